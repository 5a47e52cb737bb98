using System;
using System.Linq;
using System.ComponentModel;
using Obnofen.Pospac.Engine.Invoke;

namespace Obnofen.Pospac.Key.Toolsets
{
  /// <summary>
  /// ProductType struct to handle ProductType specific methods
  /// </summary>
  [TypeConverter(typeof(ProductTypeConverter))]
  public struct ProductType : IEquatable<ProductType>
  {
    private SecurityKey.product_type m_ProductType;

    public ProductType( SecurityKey.product_type product )
    {
      this.m_ProductType = product;
    }

    /// <summary>
    /// Determines the product type from the given part numbers
    /// </summary>
    public ProductType(System.Collections.Generic.IEnumerable<string> partNumbers)
    {
      // A bare token or a hyphen suffix of 1 to 4 selects LV.
      System.Text.RegularExpressions.Regex partNumberExpression = new System.Text.RegularExpressions.Regex(@"\b(?<=\d*\x2d)?(?!\d*\x2d)[1|2|3|4]\b", System.Text.RegularExpressions.RegexOptions.CultureInvariant);

      System.Text.RegularExpressions.Regex fmPartNumberExpression = new System.Text.RegularExpressions.Regex(@"\b(?<=\d*\x2d)?(?!\d*\x2d)22\b", System.Text.RegularExpressions.RegexOptions.CultureInvariant);

      // The FM pattern is tested first, so FM wins when part numbers of both kinds are present.
      if (partNumbers.Any(x => fmPartNumberExpression.IsMatch(x)))
      {
        this.m_ProductType = SecurityKey.product_type.FM;
      }
      else if (partNumbers.Any(x => partNumberExpression.IsMatch(x)))
      {
        this.m_ProductType = SecurityKey.product_type.LV;
      }
      else
      {
        // This falls back to AV when no part number matches, including when the sequence is empty.
        this.m_ProductType = ProductType.Default.Value;
      }
    }

    /// <summary>
    /// This only ever yields FM or AV. LV and MV are never derived from options.
    /// </summary>
    public ProductType( OptionStateCollection collection )
    {
      if ( collection.Contains( SecurityKey.Option.FM ) )
      {
        this.m_ProductType = SecurityKey.product_type.FM;
      }
      else
      {
        this.m_ProductType = SecurityKey.product_type.AV;
      }
    }
        
    /// <summary>
    /// value property accessor
    /// </summary>
    public SecurityKey.product_type Value
    {
      get
      {
        return this.m_ProductType;
      }
      private set 
      {
        this.m_ProductType = value;
      }
    }
    
    /// <summary>
    /// to converting value enum to int32
    /// </summary>
    public static explicit operator int(ProductType productType)
    {      
      return (int)productType.Value;
    }

    /// <summary>
    /// Values property accessor
    /// </summary>
    public static System.Collections.Generic.IEnumerable<ProductType> Values
    {
      get
      {
        // This holds one entry per enum member, nop included.
        SecurityKey.product_type[ ] values = (SecurityKey.product_type[])( Enum.GetValues( typeof( SecurityKey.product_type ) ) );
        return Array.ConvertAll(values, delegate(SecurityKey.product_type x) 
        {
          return new ProductType( x );
        } );
      }
    }

    /// <summary>
    /// This is initialised before any constructor runs, so the part-number constructor can read
    /// Default.Value.
    /// </summary>
    private static ProductType m_ProductTypeDefault = new ProductType( SecurityKey.product_type.AV );
    /// <summary>
    /// Default property
    /// </summary>
    public static ProductType Default
    {
      get
      {
        return ProductType.m_ProductTypeDefault;
      }
    }

    private static ProductType m_ProductTypeNone = new ProductType( SecurityKey.product_type.nop );
    /// <summary>
    /// None property
    /// </summary>
    public static ProductType None
    {
      get
      {
        return ProductType.m_ProductTypeNone;
      }
    }

    /// <summary>
    /// to return Enum value in string datatype
    /// </summary>
    public override string ToString()
    {
      // This gives the numeric enum value, not its name.
      return ((int)this.Value).ToString();
    }


    /// <summary>
    /// Equalses the specified obj.
    /// </summary>
    /// <param name="obj">The obj.</param>
    /// <returns></returns>
    public override bool Equals(object obj)
    {
      if (obj != null && obj.GetType().Equals(this.GetType()))
      {
        ProductType pt = (ProductType)obj;
        return this.Value == pt.Value;
      }
      else
      {
        // For null or any other type, this falls back to ValueType.Equals, which returns false.
        return base.Equals(obj);
      }
    }

    /// <summary>
    /// Gets the hash code.
    /// </summary>
    /// <returns></returns>
    public override int GetHashCode()
    {
      return this.Value.GetHashCode();
    }

    /// <summary>
    /// comparing the left hand value with right hand value
    /// </summary>
    /// <param name="lhs">left variable value</param>
    /// <param name="rhs">right variable value</param>
    /// <returns>Returns true if value of lhs is equal to rhs else false</returns>
    public static bool operator ==(ProductType lhs, ProductType rhs)
    {
      return lhs.Equals( rhs );
    }

    /// <summary>
    /// comparing the left hand value with right hand value
    /// </summary>
    /// <param name="lhs">left variable value</param>
    /// <param name="rhs">right variable value</param>
    /// <returns>Returns true if value of lhs is not equal to rhs else false</returns>
    public static bool operator !=(ProductType lhs, ProductType rhs)
    {
      return !( lhs.Equals( rhs ) );
    }

    public bool Equals( ProductType other )
    {
      return this.Value == other.Value ;
    }
  }
}
