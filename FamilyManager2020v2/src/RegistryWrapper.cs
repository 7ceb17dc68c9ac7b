/*
 * Reads, writes and deletes a named value under a backslash-separated key path below
 * HKEY_CLASSES_ROOT. Each method opens one subkey per path segment and closes the key it came
 * from, never closing the root itself.
 */
using Microsoft.Win32;

namespace FamilyManager2020v2
{
// http://stackoverflow.com/a/3170795/466909
internal class RegistryWrapper
{
  public object Read( string path, string valueName )
  {
    RegistryKey key = Registry.ClassesRoot;
    string[] names = path.Split( '\\' );
    if( names == null || names.Length == 0 )
    {
      return null;
    }
    for( int i = 0; i < names.Length; i++ )
    {
      RegistryKey parent = key;
      // Opened read-only; a missing segment ends the walk with null.
      key = key.OpenSubKey( names[ i ] );
      if( parent != Registry.ClassesRoot )
        parent.Close();
      if( key == null )
        return null;
      if( i == names.Length - 1 )
      {
        // The key is closed after the read, and environment variable names in expandable strings
        // are returned unexpanded.
        using( key )
          return key.GetValue( valueName, null,
            RegistryValueOptions.DoNotExpandEnvironmentNames );
      }
    }
    return null;
  }

  public void Write( string path, string valueName, object value )
  {
    RegistryKey root = Registry.ClassesRoot;
    RegistryKey key = root;
    RegistryKey lastKey = root;
    string[] names = path.Split( '\\' );
    if( names == null || names.Length == 0 )
    {
      return;
    }
    for( int i = 0; i < names.Length; i++ )
    {
      // Opened writable; a segment that does not exist is created under the previous key, so the
      // whole path exists afterwards.
      key = key.OpenSubKey( names[ i ], true );
      if( key == null )
      {
        key = lastKey.CreateSubKey( names[ i ] );
      }
      if( i == names.Length - 1 )
      {
        if( value is string )
        {
          key.SetValue( valueName, value.ToString() );
        }
        else if( value is uint || value.GetType().IsEnum )
        {
          // The stored kind decides the encoding; a new value becomes a DWORD, and the unchecked
          // cast keeps the bit pattern, so 0xFFFFFFFF is passed as -1.
          object oldVal = key.GetValue( valueName, null );
          if( oldVal == null )
          {
            key.SetValue( valueName, unchecked( (int)System.Convert.ToUInt32( value ) ), RegistryValueKind.DWord );
          }
          else
          {
            RegistryValueKind kind = key.GetValueKind( valueName );
            if( kind == RegistryValueKind.DWord )
            {
              key.SetValue( valueName, unchecked( (int)System.Convert.ToUInt32( value ) ),
                RegistryValueKind.DWord );
            }
            else if( kind == RegistryValueKind.Binary )
            {
              uint val = System.Convert.ToUInt32( value );
              byte[] bytes = new byte[ 4 ];
              // Little-endian order: 0x12345678 is stored as the bytes 78 56 34 12.
              bytes[ 0 ] = (byte)( val & 0x000000FF );
              bytes[ 1 ] = (byte)( ( val & 0x0000FF00 ) >> 8 );
              bytes[ 2 ] = (byte)( ( val & 0x00FF0000 ) >> 16 );
              bytes[ 3 ] = (byte)( ( val & 0xFF000000 ) >> 24 );
              key.SetValue( valueName, bytes, RegistryValueKind.Binary );
            }
            else if( kind == RegistryValueKind.String )
            {
              // Written as x followed by eight hex digits, so 255 becomes x000000FF.
              key.SetValue( valueName,
                "x" + System.Convert.ToUInt32( value ).ToString( "X8" ) );
            }
          }
        }
        else if( value is System.Guid )
        {
          // Format B writes the GUID in braces; values of any other type write nothing.
          key.SetValue( valueName, ( (System.Guid)value ).ToString( "B" ) );
        }
      }
      // The previous key is closed once its child is open, except for the root.
      if( lastKey != root )
        lastKey.Close();
      lastKey = key;
    }
    if( key != null )
      key.Close();
  }



  public void Delete( string path, string valueName )
  {
    RegistryKey key = Registry.ClassesRoot;
    string[] names = path.Split( '\\' );
    if( names == null || names.Length == 0 )
    {
      return;
    }
    for( int i = 0; i < names.Length; i++ )
    {
      RegistryKey parent = key;
      key = key.OpenSubKey( names[ i ], true );
      if( parent != Registry.ClassesRoot )
        parent.Close();
      if( key == null )
        return;
      if( i == names.Length - 1 )
      {
        // Passing false means a missing value is ignored instead of throwing.
        key.DeleteValue( valueName, false );
        key.Close();
      }
    }
  }
}
}
