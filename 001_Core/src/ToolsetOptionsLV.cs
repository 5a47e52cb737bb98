/*
 * Builds the LV product's table of nine toolsets, each linked to the key options it requires. Part
 * numbers are the base number plus a suffix, and names come from resource strings. Suffixes -1
 * through -4 all require LV and INS.
 */
using Obnofen.Pospac.Engine.Invoke;
using Obnofen.Pospac.Key.Core;

namespace Obnofen.Pospac.Key.Toolsets
{
  internal class ToolsetOptionsLV : ToolsetOptionsMap
  {
    private void Init(string partNumber)
    {
      var tlv1 = new Toolset(partNumber + "-1", AssemblyContext.GetResourceString("ToolSet_GNSS_Inertial_1"), "");
      var tlv8 = new Toolset(partNumber + "-8", AssemblyContext.GetResourceString("ToolSet_Lidar"), "");
      var tlv9 = new Toolset(partNumber + "-9", AssemblyContext.GetResourceString("ToolSet_GNSS_Inertial_SmartBase"), "");
      var tlv10 = new Toolset(partNumber + "-10", AssemblyContext.GetResourceString("ToolSet_GNSS_Inertial_SmartBase_10"), "");
      var tlv20 = new Toolset(partNumber + "-20", AssemblyContext.GetResourceString("ToolSet_GNSS_Inertial_SingleBase"), "");
      var tlv23 = new Toolset(partNumber + "-23", AssemblyContext.GetResourceString("ToolSet_SmartBase"), "");

      var operationalLV = new OptionStateCollection(new[] { SecurityKey.Option.LV, SecurityKey.Option.INS });
      var operationalMAP = new OptionStateCollection(new[] { SecurityKey.Option.MAP });
      var operationalINVERSE = new OptionStateCollection(new[] { SecurityKey.Option.LV, SecurityKey.Option.ADVANCED, SecurityKey.Option.INS });
      // Holds the same options as operationalLV but is a separate instance, used only by -20.
      var operationalLVAdv = new OptionStateCollection(new[] { SecurityKey.Option.LV, SecurityKey.Option.INS });
      var operationalPP = new OptionStateCollection(new[] { SecurityKey.Option.ADVANCED });

      this.Map.Add(tlv1, operationalLV);
      // Suffixes -2 to -4 are built inline and share the operationalLV instance used by -1.
      this.Map.Add(new Toolset(partNumber + "-2", AssemblyContext.GetResourceString("ToolSet_GNSS_Inertial_2"), ""), operationalLV);
      this.Map.Add(new Toolset(partNumber + "-3", AssemblyContext.GetResourceString("ToolSet_GNSS_Inertial_3"), ""), operationalLV);
      this.Map.Add(new Toolset(partNumber + "-4", AssemblyContext.GetResourceString("ToolSet_GNSS_Inertial_4"), ""), operationalLV);
      // The -8 toolset needs only MAP, and -9 and -10 share the three-option set.
      this.Map.Add(tlv8, operationalMAP);
      this.Map.Add(tlv9, operationalINVERSE);
      this.Map.Add(tlv10, operationalINVERSE);
      this.Map.Add(tlv20, operationalLVAdv);
      // The -23 toolset needs only ADVANCED.
      this.Map.Add(tlv23, operationalPP);
    }

    internal ToolsetOptionsLV(string partNumber)
    {
      // Runs after the base constructor, so Map already exists when Init fills it.
      this.Init(partNumber);
    }
  }
}
