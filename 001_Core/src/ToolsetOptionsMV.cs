/*
 * Builds the MV product's table of five toolsets, each linked to the key options it requires. Part
 * numbers are the base number plus a suffix. Unlike the LV and FM tables, it has no -8 entry.
 */
using Obnofen.Pospac.Engine.Invoke;
using Obnofen.Pospac.Key.Core;

namespace Obnofen.Pospac.Key.Toolsets
{
  internal class ToolsetOptionsMV : ToolsetOptionsMap
  {
    private void Init(string partNumber)
    {
      var tmv1 = new Toolset(partNumber + "-1", AssemblyContext.GetResourceString("ToolSet_GNSS_Inertial_1"), "");
      var tmv9 = new Toolset(partNumber + "-9", AssemblyContext.GetResourceString("ToolSet_GNSS_Inertial_SmartBase"), "");
      var tmv10 = new Toolset(partNumber + "-10", AssemblyContext.GetResourceString("ToolSet_GNSS_Inertial_SmartBase_10"), "");
      var tmv20 = new Toolset(partNumber + "-20", AssemblyContext.GetResourceString("ToolSet_GNSS_Inertial_SingleBase"), "");
      var tmv23 = new Toolset(partNumber + "-23", AssemblyContext.GetResourceString("ToolSet_SmartBase"), "");

      var operationalLV = new OptionStateCollection(new[] { SecurityKey.Option.LV, SecurityKey.Option.INS });
      var operationalINVERSE = new OptionStateCollection(new[] { SecurityKey.Option.LV, SecurityKey.Option.ADVANCED, SecurityKey.Option.INS });
      // Holds the same LV and INS options as operationalLV but is a separate instance, used only
      // by -20.
      var operationalGP = new OptionStateCollection(new[] { SecurityKey.Option.LV, SecurityKey.Option.INS });
      var operationalPP = new OptionStateCollection(new[] { SecurityKey.Option.ADVANCED });

      this.Map.Add(tmv1, operationalLV);
      this.Map.Add(tmv9, operationalINVERSE);
      this.Map.Add(tmv10, operationalINVERSE);
      this.Map.Add(tmv20, operationalGP);
      this.Map.Add(tmv23, operationalPP);
    }

    internal ToolsetOptionsMV(string partNumber)
    {      
      // Runs after the base constructor, so Map already exists when Init fills it.
      this.Init(partNumber);
    }
    
  }
}
