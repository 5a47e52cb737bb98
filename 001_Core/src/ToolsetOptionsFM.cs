/*
 * Builds the FM product's table that links each toolset to the set of key options it requires.
 * Each toolset's part number is the base part number plus a numeric suffix. Names come from
 * resource strings, and descriptions are left empty.
 */
using Obnofen.Pospac.Engine.Invoke;
using Obnofen.Pospac.Key.Core;

namespace Obnofen.Pospac.Key.Toolsets
{ 
  public class ToolsetOptionsFM : ToolsetOptionsMap
  {
    private void Init(string partNumber)
    {
      var tfm8 = new Toolset(partNumber + "-8", AssemblyContext.GetResourceString("ToolSet_Lidar"), "");
      var tfm9 = new Toolset(partNumber + "-9", AssemblyContext.GetResourceString("ToolSet_GNSS_Inertial_SmartBase"), "");
      var tfm10 = new Toolset(partNumber + "-10", AssemblyContext.GetResourceString("ToolSet_GNSS_Inertial_SmartBase_10"), "");
      var tfm22 = new Toolset(partNumber + "-22", AssemblyContext.GetResourceString("ToolSet_TAT"), "");
      var tfm20 = new Toolset(partNumber + "-20", AssemblyContext.GetResourceString("ToolSet_GNSS_Inertial_SingleBase"), "");
      var tfm23 = new Toolset(partNumber + "-23", AssemblyContext.GetResourceString("ToolSet_SmartBase"), "");

      var operationalMAP = new OptionStateCollection(new[] { SecurityKey.Option.MAP });
      // One instance is shared by the -9 and -10 entries.
      var operationalINVERSE = new OptionStateCollection(new[] { SecurityKey.Option.LV, SecurityKey.Option.ADVANCED, SecurityKey.Option.INS });
      var operationalPP = new OptionStateCollection(new[] { SecurityKey.Option.ADVANCED });
      var operationalFM = new OptionStateCollection(new[] { SecurityKey.Option.FM });
      var operationalGP = new OptionStateCollection(new[] { SecurityKey.Option.LV, SecurityKey.Option.INS });


      // Toolset equality compares part numbers ignoring case, so the suffix alone tells the
      // entries apart.
      this.Map.Add(tfm8, operationalMAP);
      this.Map.Add(tfm9, operationalINVERSE);
      this.Map.Add(tfm10, operationalINVERSE);
      this.Map.Add(tfm20, operationalGP);
      this.Map.Add(tfm22, operationalFM);
      this.Map.Add(tfm23, operationalPP);
    }

    internal ToolsetOptionsFM(string partNumber)
    {
      // Runs after the base constructor, which must already have created Map.
      this.Init(partNumber);
    }

  }
}
