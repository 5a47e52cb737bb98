/*
 * Picks the toolset-to-options map for a product type and customer part number. ReadToolsets reads
 * module options from a SecurityKey, derives the product type from them, and asks the chosen map
 * which toolsets those options cover.
 */
using System.Linq;
using Obnofen.Pospac.Engine.Invoke;
using Obnofen.Pospac.Key.Core;

namespace Obnofen.Pospac.Key.Toolsets
{
  public sealed class ToolsetManager
  {
    IToolsetOptionsMap m_Map;

    public ToolsetManager(ProductType product, CustomerType customer)
      : this(product.Value, customer)
    {

    }

    public ToolsetManager(SecurityKey.product_type product, CustomerType customer)
    {
      // Every map receives the customer's base part number and appends its own suffixes to it.
      PartNumber pNum = new PartNumber(customer);
      switch (product)
      {
        case SecurityKey.product_type.MV:
          m_Map = new ToolsetOptionsMV(pNum.Number);
          break;
        case SecurityKey.product_type.LV:
          m_Map = new ToolsetOptionsLV(pNum.Number);
          break;
        case SecurityKey.product_type.FM:
          m_Map = new ToolsetOptionsFM(pNum.Number);
          break;
        // AV and any product type not listed, nop included, fall through to the AV map.
        case SecurityKey.product_type.AV:
        default:
          m_Map = new ToolsetOptionsAV(pNum.Number);
          break;
      }
    }

    public IToolsetOptionsMap ToolsetOptionsMap
    {
      get
      {
        return this.m_Map;
      }
    }

    public static ToolsetCollection ReadToolsets( SecurityKey key, CustomerType customer )
    {
      System.Collections.Generic.IEnumerable<Obnofen.Pospac.Engine.Invoke.SecurityKey.OptionState> options;
      int rc = key.GetModuleOptions( out options );
      // Continues when the call succeeded or still returned options; otherwise the result is an
      // empty collection.
      if ( rc == 0 || options.Count() > 0 )
      {
        OptionStateCollection optionsCollection = new OptionStateCollection( options );
        ProductType type = new ProductType( optionsCollection );
        ToolsetManager manager = new ToolsetManager( type, customer );
        ToolsetCollection toolsets = manager.ToolsetOptionsMap.Toolsets( optionsCollection );
        return toolsets;
      }
      return new ToolsetCollection( );
    }
  }
}
