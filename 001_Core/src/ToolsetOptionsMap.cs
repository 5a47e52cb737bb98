using System.Collections.Generic;
using Obnofen.Pospac.Engine.Invoke;

namespace Obnofen.Pospac.Key.Toolsets
{
  /// <summary>
  /// Template for ToolsetOptionsMap
  /// </summary>
  public interface IToolsetOptionsMap
  {
    /// <summary>
    /// ToolsetList property accessor to get the toolset list for customer
    /// </summary>
    System.Collections.Generic.ICollection<Toolset> ToolsetList
    {
      // Only a getter is declared. The shown implementations fill their entries through Map in
      // their constructors, so callers can read the list but cannot replace it through this
      // interface.
      get;
    }

    /// <summary>
    /// TryGetValue method to check weather the the given toolset has options associated with it
    /// </summary>
    /// <param name="toolset">input toolset to check weather it has sub options</param>
    /// <param name="optionsCollection">out collection object of option state list</param>
    /// <returns>if one or more options are associated with the given toolset then returns true else false</returns>
    bool TryGetValue( Toolset toolset, out OptionStateCollection optionsCollection );
    
    /// <summary>
    /// Toolsets method to get the toolsets for the given option state collection list
    /// </summary>
    /// <param name="optionsCollection">Option state collection list</param>
    /// <returns>Toolsets for the given option state collection list</returns>
    ToolsetCollection Toolsets( OptionStateCollection optionsCollection );

    /// <summary>
    /// GetOptions is used to genarate the option state collection list for the given toolset collection list
    /// </summary>
    /// <param name="toolsets">toolset collection list</param>
    /// <returns>returns the option state collection list</returns>
    OptionStateCollection GetOptions( ToolsetCollection toolsets );
  };
}
