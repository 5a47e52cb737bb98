/*
 * Lets designers and property grids list the SecurityKey.product_type values and convert them to
 * and from localized display names and integers. Display names come from a string table in this
 * assembly, which is located by name on first use and cached. Lookup keys are built from the
 * numeric value.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
// for Resource management
using System.Resources;
using System.Threading;
using Obnofen.Pospac.Engine.Invoke;

namespace Obnofen.Pospac.Key.Toolsets
{
  /// <summary>
  /// Product Type strings and enumeration helper
  /// </summary>
  internal class ProductTypeConverter : TypeConverter
  {
    private const string StringTable = "StringTable";
    /// <summary>
    /// Filled on the first GetStandardValues call with every product_type value and reused
    /// afterwards.
    /// </summary>
    protected StandardValuesCollection m_Collection;
    private ResourceManager m_RM;

    public ProductTypeConverter()
      : base()
    {
    }

    public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
    {
      return true;
    }

    public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
    {
      if (this.m_Collection == null)
      {
        this.m_Collection = new StandardValuesCollection(Enum.GetValues( typeof( SecurityKey.product_type ) ) );
      }
      return this.m_Collection;
    }

    public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
    {
      if (sourceType == typeof(string) || sourceType == typeof(int))
      {
        return true;
      }

      return base.CanConvertFrom(context, sourceType);
    }

    public override Object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
    {
      if (value == null)
      {
        return null;
      }

      if (value is string)
      {
        string str = (string)value;
        // Matches the text against each value's display name in the current UI culture; returns
        // null rather than throwing when nothing matches.
        foreach (object o in this.GetStandardValues(context))
        {
          if (this.GetString(context, culture, o) == str)
            return o;
        }
        return null;
      }
      else if (value is int)
      {
        int iValue = (int)value;
        // Compares against each member's numeric value; a number with no member gives null.
        foreach (object o in this.GetStandardValues(context))
        {
          if (iValue == (int)o)
          {
            return o;
          }
        }
        return null;
      }
      return base.ConvertFrom(context, culture, value);
    }

    public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
    {
      if (destinationType == typeof(ProductType))
      {
        return true;
      }
      if (destinationType == typeof(string) || destinationType == typeof(int))
      {
        return true;
      }
      return base.CanConvertTo(context, destinationType);
    }

    public override Object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, Object value, Type destinationType)
    {
      if (destinationType == typeof(string))
      {
        return this.GetString(context, culture, value);
      }
      else if (destinationType == typeof(int))
      {
        // Accepts either a ProductType or any value that unboxes to int.
        return (value is ProductType) ? (int)(ProductType)value : (int)value;
      }
      return base.ConvertTo(context, culture, value, destinationType);
    }

    private string GetString(ITypeDescriptorContext context, CultureInfo culture, Object value)
    {
      string str = String.Empty;

      if (this.m_RM == null)
      {
        Assembly assembly = this.GetType().Assembly;
        string rscName = "";
        string[] names = assembly.GetManifestResourceNames();
        // Takes the first manifest resource whose name contains "StringTable" and cuts the name
        // right after that word, e.g. "A.Resources.StringTable.resources" becomes
        // "A.Resources.StringTable", the base name ResourceManager expects.
        foreach (string name in names)
          if (name.IndexOf(StringTable) != -1)
          {
            int pos = name.IndexOf(StringTable);
            rscName = name.Substring(0, pos + StringTable.Length);
            break;
          }
        if (rscName.Length == 0)
          throw new ApplicationException(string.Format("String table not found in assembly {0}", assembly.FullName));
        this.m_RM = new ResourceManager(rscName, assembly);
      }

      if (value is Enum)
      {
        // Enum values are keyed by number, and ProductType.ToString also returns the number, so
        // both produce keys like "ProductType.2.Name".
        str = ((int)value).ToString();
      }
      else
      {
        str = value.ToString();      
      }

      str = "ProductType." + str + ".Name";

      // Dissallow plus signs in symbol name
      str = str.Replace('+', '.');
      // The culture argument is overridden; lookup always uses the current thread's UI culture.
      culture = Thread.CurrentThread.CurrentUICulture;
      str = this.m_RM.GetString(str, culture);
      if (str == null)
      {
        string.Format("String resource {0} missing from {1}", "ProductType."+value, this.m_RM.BaseName);
        // A missing entry yields the raw value followed by " (NIST)", so callers never receive
        // null.
        str = value + " (NIST)";
      }

      return str;
    }
  }
}
