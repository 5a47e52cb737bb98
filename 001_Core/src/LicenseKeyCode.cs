/*
 * Decodes a Base64 license string into an array of integers and exposes fields read from fixed
 * positions in it: validity, version, per-module demo flags and the licensed toolsets. It also
 * hands the bytes to a SecurityKey for upgrade and expiry checks. The constructor does all the
 * decoding. It decrypts the data, verifies a CRC16 stored at positions 7 and 8, removes those two
 * bytes and keeps the result in the password field; on any failure it catches, it sets that field
 * to null. Every other member tests IsValid first and returns a fixed default when the key did not
 * decode.
 */
using System;
using Obnofen.Pospac.Engine.Invoke;
using Obnofen.Pospac.Key.Core;
using System.Linq;

namespace Obnofen.Pospac.Key.Toolsets
{
  /// <summary>
  /// LicenseKeyCode to retrive the Key properties.
  /// </summary>
  public class LicenseKeyCode
  {
    /// <summary>
    /// Holds the decoded key bytes widened to int, each in 0..255; null marks an invalid key. The
    /// constructor replaces this initial array on every path that returns normally.
    /// </summary>
    int[] password = new int[18];

    /// <summary>
    /// Constructor foe LicenseKeyCode object
    /// </summary>
    /// <param name="passwordText">license key</param>
    public LicenseKeyCode(string passwordText)
    {
      if ( !string.IsNullOrEmpty( passwordText ) )
      {
        try
        {
          
          // Malformed Base64 raises FormatException, which the catch below turns into an invalid
          // key; any other exception leaves the constructor.
          byte[] package = Convert.FromBase64String( passwordText );
          byte[] unZippedByteArray = Cryptography.DecryptData( package );

          // Starts as invalid so that a buffer shorter than 20 bytes or a checksum mismatch leaves
          // password null.
          this.password = null;
          if ( unZippedByteArray.Length >= 20 )
          {
            // The stored checksum is big-endian in bytes 7 and 8: 0x12 and 0x34 give 0x1234 =
            // 4660.
            int crcKey = ( unZippedByteArray[ 7 ] << 8 ) + unZippedByteArray[ 8 ];
            // These bytes are zeroed before recomputing, because the checksum covers the first 20
            // bytes including these two positions.
            unZippedByteArray[ 7 ] = 0;
            unZippedByteArray[ 8 ] = 0;
            int calcKey = CRC16.Checksum( unZippedByteArray, 20 );
            if ( calcKey == crcKey )
            {
              // Moves everything from byte 9 down by two over the checksum bytes; the length is
              // unchanged, so the last two entries appear twice. Indexes used elsewhere in this
              // class refer to this shifted layout, e.g. password[15] holds decrypted byte 17.
              Array.Copy( unZippedByteArray, 9, unZippedByteArray, 7, unZippedByteArray.Length - 9 );
              this.password = Array.ConvertAll<byte, int>( unZippedByteArray, delegate( byte x ) { return x; } );
              if ( this.password.Count() < 18 )
              {
                this.password = null;
              }
            }
          }
        }
        catch ( FormatException )
        {
          this.password = null;
        }
      }
      else
      {
        this.password = null;
      }
    }

    /// <summary>
    /// IsValid accessor 
    /// </summary>
    public bool IsValid
    {
      get
      {
        return !( this.password == null );
      }
    }

    /// <summary>
    /// UpgradeKey method to check weather the key is upgradable or not
    /// </summary>
    /// <param name="key">input key to verify with the securitykey object</param>
    /// <returns></returns>
    public int UpgradeKey( SecurityKey key )
    {
      if ( this.IsValid && this.password.Count() >= 18 )
      {
        // Narrowing back to byte loses nothing, since every entry came from a byte.
        byte[] keyData = Array.ConvertAll<int, byte>( this.password, 
          delegate( int x ) { return (byte)x; } );
        return key.Upgrade( keyData );
      }
      else
      {
        // 115 is returned only when the key did not decode; otherwise the result of key.Upgrade is
        // passed through.
        return 115;
      }
    }


    /// <summary>
    /// GetExpiryInfo is to get the key expiry info for a given key number
    /// </summary>
    /// <param name="key">input key to check the expiry date</param>
    /// <param name="expiry">expiry date of the key</param>
    /// <param name="serialNumber">serial number of the given key</param>
    /// <param name="productType">input key product type</param>
    /// <returns></returns>
    public int GetExpiryInfo( SecurityKey key, out DateTime expiry, 
      out int serialNumber, out SecurityKey.product_type productType )
    {
      // Stays -1 for an undecoded key, with the out values set to MinValue, 0 and nop; otherwise
      // ExtractExpiryDateTime supplies the result.
      int retval = -1;
      if ( this.IsValid && this.password.Count() >= 8 )
      {
        byte[] keyInBytes = 
          Array.ConvertAll<int, byte>( this.password, delegate( int x ) { return (byte)x ; } );
        retval = key.ExtractExpiryDateTime( keyInBytes, out expiry, 
          out serialNumber, out productType );
      }
      else
      {
        expiry = DateTime.MinValue;
        serialNumber = 0;
        productType = SecurityKey.product_type.nop;
      }
      return retval;
      
    }


    /// <summary>
    /// Version property accessor to verify that the user is using match version of pospac
    /// </summary>
    public string Version
    {
      get
      {
        if ( this.IsValid && this.password.Count() >= 18 )
        {
          // Major uses the low seven bits of entry 15; its top bit is the FMLiteMapper demo flag
          // read in DemoStatus.
          int major = this.password[ 15 ] & 0x7F;
          // Minor is the upper ten bits of the big-endian 16-bit value in entries 16 and 17: 0x01
          // and 0x40 give 320 / 64 = 5.
          int minor = ( ( this.password[ 16 ] * 256 ) + this.password[17] ) / 64;
          SecurityKey.Version keyVersion = new SecurityKey.Version(major, minor);
          return keyVersion.ToString();
        }
        else
        {
          return "1.0";
        }
      }
    }

    /// <summary>
    /// Returns false only when one of the three listed modules has its demo bit clear; a set bit,
    /// an unlisted module or an invalid key all give true.
    /// </summary>
    private bool DemoStatus( int module )
    {
      if ( this.IsValid && this.password.Count() >= 15 )
      {
        switch ( (SecurityKey.Module)module )
        {
          case SecurityKey.Module.POSPac_MMS:
            {
              if ( ( this.password[14] & 0x20 ) == 0 )
              {
                return false;
              }
              return true;
            }
          case SecurityKey.Module.POSPac:
            {
              if ( (this.password[ 14 ] & 4)== 0 )
              {
                return false;
              }
              return true;
            }
          case SecurityKey.Module.FMLiteMapper:
            {
              if ( ( this.password[15] & 0x80) == 0 )
              {
                return false;
              }
              return true;
            }
          default:
            {
              return true;
            }
        }
      }
      else
      {
        return true;
      }

    }
    /// <summary>
    /// Toolsets property to fetch the toolsets from the given key.
    /// </summary>
    public ToolsetCollection Toolsets
    {
      get
      {
        if ( this.IsValid && this.password.Count() >= 18 )
        {
          int offset = 8;
          OptionStateCollection optionList = new OptionStateCollection( );
          // Walks the modules from POSPac_MMS down to FMLiteMapper, reading two entries per module
          // starting at index 8.
          for ( int i = (int)SecurityKey.Module.POSPac_MMS; i >= (int)SecurityKey.Module.FMLiteMapper; --i )
          {
            int bitfield = ( password[ offset + 1 ] << 0x10 ) + this.password[ offset ];
            offset += 2;
            
            // Tests bits 0..15 and stops early once no set bits remain. Each set bit j gives
            // option (module << 16) + j, so module 2 with bit 3 gives 0x20003.
            for (int j = 0; j < 16 && bitfield != 0 ; bitfield >>= 1, ++j)
            {
              if ( (bitfield & 0x01) != 0 )
              {
                int option = ( i << 0x10 ) + j;
                SecurityKey.OptionState opt = 
                  new SecurityKey.OptionState((SecurityKey.Option)option, DemoStatus( i ) );
                optionList.Add( opt );
              }
            }
          }

          // The product type is FM if the options include FM and AV otherwise; the customer is
          // always PRC here.
          ProductType type = new ProductType( optionList );
          ToolsetManager manager = new ToolsetManager( type, new CustomerType( CustomerType.Customer.PRC ) );
          ToolsetCollection toolsets = manager.ToolsetOptionsMap.Toolsets( optionList );
          return toolsets;
        }
        else
        {
          return new ToolsetCollection( );
        }
      }
    }
  }
}
