using System;
// for best practices from FxCopy
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
// for Serializable attribute
using System.Runtime.Serialization;
using Obnofen.Pospac.Key.Core;

namespace Obnofen.Pospac.Key.Toolsets
{
  /// <summary>
  /// This Toolset struct describes the attributes of the toolset
  /// </summary>
  [Serializable]
  [DataContract( Namespace = "http://schemas.pospac.example/pospackey/2010/09/" )]
  [SuppressMessage( "Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "int" )]
  public class Toolset : IEquatable<Toolset>, IExtensibleDataObject
  {
    private string m_Name;
    private string m_PartNumber;
    private string m_Description;
    private ExtensionDataObject m_ExtensionData;

    /// <summary>
    /// Name: Name
    /// Description: The accessor of name
    /// Purpose: can be used to set and get the name of the toolset
    /// </summary>
    /// <value>The name.</value>
    [DataMember]
    public string Name
    {
      get { return this.m_Name; }
      set { this.m_Name = value ?? string.Empty; }
    }

    [DataMember( IsRequired = true )]
    public string PartNumber
    {
      get { return this.m_PartNumber; }
      set { this.m_PartNumber = ( value ?? string.Empty ).Trim(); }
    }

    [DataMember]
    public string Description
    {
      get { return this.m_Description; }
      set { this.m_Description = value ?? string.Empty; }
    }

    /// <summary>
    /// Name: DemoStatus
    /// Description: demo status accessor
    /// Purpose: used to set and get the demo status.
    /// </summary>
    /// <value>The demo status.</value>
    [DataMember]
    public bool DemoStatus
    {
      get;
      set;
    }

    /// <summary>
    /// Name: Toolset
    /// Description: Constructotr
    /// Purpose: Creates a new Toolset object to store the toolset properties
    /// </summary>
    /// <param name="partNumber">The part number.</param>
    /// <param name="name">The toolset name.</param>
    /// <param name="description">The description.</param>
    public Toolset(string partNumber, string name, string description)
      : this(partNumber, name, description, false)
    {
    }

    public Toolset(string partNumber, string name, string description, bool demoStatus)
    {
      this.PartNumber = partNumber;
      this.Name = name;
      this.Description = description;
      this.DemoStatus = demoStatus;
    }

    public Toolset(Toolset toolset, bool demoStatus)
    {
      this.PartNumber = toolset.PartNumber;
      this.Name = toolset.Name;
      this.Description = toolset.Description;
      this.DemoStatus = demoStatus;
    }
    #region IEquatable<Toolset> Members

    public override string ToString()
    {
      return string.Format( CultureInfo.CurrentCulture,
        "{0} {1} {2} {3}", this.PartNumber, this.Name, this.Description, this.DemoStatus.ToString() );
    }

    /// <summary>
    /// Equalses the specified other.
    /// </summary>
    /// <param name="other">The other.</param>
    /// <returns></returns>
    public bool Equals( Toolset other )
    {
      if (other != null)
      {
        return String.Equals( this.PartNumber, other.PartNumber, StringComparison.OrdinalIgnoreCase );
      }
      else
      {
        return base.Equals( other );
      }
    }

    #endregion

    /// <summary>
    /// Equalses the specified obj.
    /// </summary>
    /// <param name="obj">The obj.</param>
    /// <returns></returns>
    public override bool Equals( object obj )
    {
      if (obj != null && obj.GetType().Equals( this.GetType() ))
      {
        Toolset toolset = obj as Toolset;
        if ( toolset != null )
        {
          return String.Equals(this.PartNumber, toolset.PartNumber, StringComparison.OrdinalIgnoreCase);
        }
      }
      return base.Equals( obj );
    }

    /// <summary>
    /// Gets the hash code.
    /// </summary>
    /// <returns></returns>
    public override int GetHashCode()
    {
      return StringComparer.OrdinalIgnoreCase.GetHashCode( this.PartNumber );
    }

    /// <summary>
    /// Performs an equality comparison on two <see cref="Toolset"/> objects.
    /// </summary>
    /// <param name="left">The left.</param>
    /// <param name="right">The right.</param>
    /// <returns>
    /// 	<c>true</c> if the specified <see cref="Object"/>s are equal; otherwise, <c>false</c>.
    /// </returns>
    public static bool operator == ( Toolset left, object right )
    {
      return ReferenceEquals( left, right ) || ( !ReferenceEquals( left, null ) && left.Equals( right ) );
    }

    /// <summary>
    /// Performs an inequality comparison on two <see cref="Toolset"/> objects.
    /// </summary>
    /// <param name="left">The left.</param>
    /// <param name="right">The right.</param>
    /// <returns>
    /// 	<c>true</c> if the specified <see cref="Object"/>s are unequal; otherwise, <c>false</c>.
    /// </returns>
    public static bool operator != ( Toolset left, object right )
    {
      return !( left == right );
    }


    #region IExtensibleDataObject Members

    public ExtensionDataObject ExtensionData
    {
      get
      {
        return this.m_ExtensionData;
      }
      set
      {
        this.m_ExtensionData = value;
      }
    }
    #endregion
  }
}
