/*
 * Carries one family tile's bound display data: its name, tooltip text and two image file paths.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace FamilyManager2020v2
{
  public class Item : ObservableCollection<Item>
  {
    public string PictureID { get; set; }
    public string Name { get; set; }
    public string Tip { get; set; }
    public string PictureIDover { get; set; }
  }
}
