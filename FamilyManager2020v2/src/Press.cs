/*
 * Simulates typing by posting a key-down and a key-up window message for each character of a
 * string to the current process's main window. The messages are queued rather than sent, so the
 * keys take effect after Keys returns, in the order they were posted.
 */
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace FamilyManager2020v2
{
public partial class Page1
{
// Push key inputs without creating Hotkeys
// https://forums.autodesk.com/t5/revit-api-forum/macro-that-fires-if-file-opens/m-p/8731695
public class Press
{
  [DllImport( "user32.dll" )]
  static extern uint MapVirtualKey( uint uCode, uint uMapType );

  enum KEYBOARD_MSG : uint
  {
    WM_KEYDOWN = 0x0100,
    WM_KEYUP = 0x0101
  }

  enum WH_KEYBOARD_LPARAM : uint
  {
    KEYDOWN = 0x00000001, // Bits 0-15: The repeat count: 
    KEYUP = 0xC0000001  // Bits 30: The previous key state
    // Bits 31: The transition state {0=key being pressed, 1=key being released}
  }

  enum MVK_MAP_TYPE : uint
  {
    VKEY_TO_SCANCODE = 0,
    SCANCODE_TO_VKEY = 1,
    VKEY_TO_CHAR = 2,
    SCANCODE_TO_LR_VKEY = 3
  }

  [DllImport( "USER32.DLL" )]
  public static extern bool PostMessage(
     System.IntPtr hWnd, uint msg, uint wParam, uint lParam );

  private static void OneKey( System.IntPtr handle, char letter )
  {
    // The character's code is used directly as a virtual-key code and mapped to its hardware scan
    // code.
    uint scanCode = MapVirtualKey( letter, (uint)MVK_MAP_TYPE.VKEY_TO_SCANCODE );
    // The scan code fills bits 16 to 23 of lParam, combined with the repeat-count and state flags
    // from the enum.
    uint lParamDown = ( (uint)WH_KEYBOARD_LPARAM.KEYDOWN ) | ( scanCode << 16 );
    uint lParamUp = ( (uint)WH_KEYBOARD_LPARAM.KEYUP ) | ( scanCode << 16 );
    PostMessage( handle, (uint)KEYBOARD_MSG.WM_KEYDOWN, letter, lParamDown );
    PostMessage( handle, (uint)KEYBOARD_MSG.WM_KEYUP, letter, lParamUp );
  }

  public static void Keys( string command )
  {
    // Targets the main window of the running process, which for an add-in is the host Revit
    // window.
    System.IntPtr handle = Process.GetCurrentProcess().MainWindowHandle;

    foreach( char letter in command )
    {
      OneKey( handle, letter );
    }
  }
}
}
}
