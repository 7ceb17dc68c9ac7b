/*
 * Runs a dockable Revit pane that browses a family library folder as a tree and shows the selected
 * folder's .rfa files as image tiles. On load, each top-level folder with any .rfa beneath it
 * becomes a node with a placeholder child, and expanding a node swaps the placeholder for its own
 * qualifying subfolders. Selecting a node first applies the nearest Settings.ini found by walking
 * up the path, then lists that folder's families through the filter box. Clicking a tile stores
 * the family name and paths in MyVars1.singleton and raises the external event, so the handler
 * acts later in Revit's API context; right-clicking opens a matching document.
 */
using System.Windows;
using System.Windows.Controls;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using System.Drawing;
using System.IO;
using System.Windows.Media.Imaging;
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Windows.Media;
using System.Linq;
using System.Windows.Input;
using Autodesk.Revit.Attributes;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Navigation;
using RevitAddinJalvizo;

namespace FamilyManager2020v2
{
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public partial class Page1 : Page, IDockablePaneProvider
    {

  /// <summary>
  /// Handler and event come from the constructor and must belong together, because MakeRequest
  /// records the request on this handler and then raises this event.
  /// </summary>
  private RequestHandler m_Handler;
  private ExternalEvent m_ExEvent;

  public string SelectedImagePath { get; set; }
  /// <summary>
  /// Rebuilt from scratch by each listing and bound to ListBoxConverter; a new list only shows once
  /// ListFamilyFiles reassigns ItemsSource.
  /// </summary>
  public List<Item> Items { get; set; }

 


  /// <summary>
  /// Raising the event only queues it; Revit calls the handler later, when it can take API calls,
  /// so this returns before the request is carried out.
  /// </summary>
  private void MakeRequest(RequestId request)
  {
    m_Handler.Request.Make( request );
    m_ExEvent.Raise();
  }

  /// <summary>
  /// Null placeholder added as the only child of an unexpanded folder node so WPF draws an
  /// expander; folder_Expanded recognises an unloaded node by this single child.
  /// </summary>
  private object dummyNode = null;

  /// <summary>
  /// Full path of the selected node without a trailing separator; listing and click handlers append
  /// a backslash and file names, and do nothing while it is empty.
  /// </summary>
  private string selectedFolder = "";

        /// <summary>
        /// Only builds the XAML and stores the event pair; the tree is filled later by the Loaded
        /// handler.
        /// </summary>
        public Page1(ExternalEvent exEvent,
                          RequestHandler handler)


        {
            InitializeComponent();

            m_Handler = handler;
            m_ExEvent = exEvent;
        }

        /// <summary>
        /// Called by Revit when the pane is registered: the page itself becomes the pane content,
        /// opening as a tab behind the Properties palette.
        /// </summary>
        public void SetupDockablePane(DockablePaneProviderData data)
        {
            data.FrameworkElement = this;
            data.InitialState.DockPosition = DockPosition.Tabbed;
            data.InitialState.TabBehind = DockablePanes.BuiltInDockablePanes.PropertiesPalette;
        }

        private void PaneInfoButton_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Saves the chosen folder to the install folder's Settings.ini and to MyVars1.singleton;
        /// cancelling leaves both unchanged. The tree is built only while empty on load, hence the
        /// restart prompt.
        /// </summary>
        private void MenuItem1_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog d = new System.Windows.Forms.FolderBrowserDialog();
            d.Description = "Select Families folder";
            d.SelectedPath = MyVars1.singleton.FamilyPathSet;
            System.Windows.Forms.DialogResult result = d.ShowDialog();
            if (result != System.Windows.Forms.DialogResult.OK) return;
            string InstallFolder = _InstallPath();

            Inifile _ini = new Inifile(InstallFolder + "\\Resources\\Settings.ini");
            MyVars1.singleton.FamilyPathSet = d.SelectedPath;
            _ini.IniWriteValue("Settings", "FamilyPathSet", d.SelectedPath);
            TaskDialog.Show("Family Manager", "Please restart Revit to use selected folder.");
        }

        /// <summary>
        /// Counterpart of WakeUp.
        /// </summary>
        public void DozeOff()
        {
            EnableCommands(false);
        }

        /// <summary>
        /// No control is disabled here; false shows the wait cursor over the page and true restores
        /// the arrow.
        /// </summary>
        public void EnableCommands(bool status)
        {
            if (!status) this.Cursor = Cursors.Wait; else this.Cursor = Cursors.Arrow;
        }

        public void WakeUp()
        {
            EnableCommands(true);
        }

        private void MenuItem2_Click(object sender, RoutedEventArgs e)
        {
            // Cursor.Position from Windows Forms is in screen pixels and is used directly as the
            // About window's Left and Top.
            MyVars1.singleton.mPoint = System.Windows.Forms.Cursor.Position;
            About _about = new About();
            _about.Left = MyVars1.singleton.mPoint.X;
            _about.Top = MyVars1.singleton.mPoint.Y;
            _about.Show();
        }

        /// <summary>
        /// Loaded can fire again when the pane is shown again, so the tree is filled only while it
        /// is still empty; branding is reread from the install folder's Settings.ini each time.
        /// </summary>
        private void FamilyManager2020v2_Loaded(Object sender, RoutedEventArgs e)
        {
            

            Items = new List<Item>();


            if (treeView1.Items.Count == 0)
            {
                // Each top-level folder under FamilyPathSet becomes a node whose Tag holds the
                // full path later used by selection and expansion.
                foreach (string d in Directory.GetDirectories(MyVars1.singleton.FamilyPathSet + "\\"))
                {


                    TreeViewItem item = new TreeViewItem();
                    item.Header = d.Substring(d.LastIndexOf("\\") + 1);

                    item.Tag = d;
                    item.ToolTip = d;
                    item.FontWeight = FontWeights.Normal;
                    item.Items.Add(dummyNode);
                    item.Expanded += new RoutedEventHandler(folder_Expanded);

                    List<string> rfaFiles = new List<string>();
                    // Searches every level below the folder, so a folder is listed when any nested
                    // subfolder holds an .rfa file even if it holds none itself; branches without
                    // one are never added.
                    rfaFiles.AddRange(Directory.GetFiles(d, "*.rfa", SearchOption.AllDirectories));
                    if (rfaFiles.Count == 0) { }
                    else
                    {
                        treeView1.Items.Add(item);
                    }
                }
            }


            string InstallFolder = _InstallPath();

            //Initialise App with defaults
            Inifile _ini = new Inifile(InstallFolder + "\\Resources\\Settings.ini");

            company.Text = _ini.IniReadValue("Branding", "CompanyName");
            Address1.Text = _ini.IniReadValue("Branding", "Address1");
            Address2.Text = _ini.IniReadValue("Branding", "Address2");
            Address3.Text = _ini.IniReadValue("Branding", "Address3");
            Telephone.Text = "Telephone: " + _ini.IniReadValue("Branding", "Phone");
            string website = _ini.IniReadValue("Branding", "Website");
            hyp.NavigateUri = new Uri(website);
            hyptxt.Text = website;

            string _imageFile = InstallFolder + "\\Resources\\companylogo.png";
            imgTitle.Source = new BitmapImage(new Uri(_imageFile));

            // Only the exact lowercase string true hides the menu; any other value leaves it as
            // declared in XAML.
            if (MyVars1.singleton.HideMnu == "true")
            {
                Mnu.Visibility = Visibility.Collapsed;
            }
        }

        //TreeView
        private void ExpandFirstNodeTree()
        {
            // ContainerFromItem returns null for nodes whose containers are not generated yet,
            // such as before the tree is rendered, and those nodes are skipped.
            foreach (Object item in treeView1.Items)
            {
                TreeViewItem _item_tree = (TreeViewItem)treeView1.ItemContainerGenerator.ContainerFromItem(item);
                if (_item_tree == null) { }
                else _item_tree.IsExpanded = true;
            }
        }



        /// <summary>
        /// Decodes the stream with System.Drawing, takes a same-size thumbnail copy, re-encodes it
        /// as PNG into a MemoryStream and loads that into a WPF BitmapImage. The GDI images can be
        /// disposed before EndInit because the BitmapImage reads only the memory stream.
        /// </summary>
        public static BitmapImage returnImage(Stream iconStream)
        {


            System.Drawing.Bitmap im = new System.Drawing.Bitmap(iconStream);
            System.Drawing.Image img = im.GetThumbnailImage(im.Width, im.Height, null, System.IntPtr.Zero);
            System.Windows.Media.Imaging.BitmapImage image = new System.Windows.Media.Imaging.BitmapImage();
            image.BeginInit();
            image.StreamSource = ConvertImageToMemoryStream(img);
            img.Dispose();
            im.Dispose();
            image.CreateOptions = System.Windows.Media.Imaging.BitmapCreateOptions.PreservePixelFormat;
            image.EndInit();
            return image;
        }

        /// <summary>
        /// The caller takes ownership of the returned stream.
        /// </summary>
        public static MemoryStream ConvertImageToMemoryStream(System.Drawing.Image img)
        {
            MemoryStream ImageStream = new MemoryStream();

            img.Save(ImageStream, System.Drawing.Imaging.ImageFormat.Png);


            return ImageStream;
        }

        /// <summary>
        /// Depth-first search that stops at the first file whose full path contains fileType
        /// anywhere, checking a folder's own files before descending into its subfolders.
        /// </summary>
        private bool FileExistsRecursive(string dir, string fileType)
        {
            foreach (string f in Directory.GetFiles(dir))
            {
                if (f.Contains(fileType))
                {
                    return true;
                }
            }

            foreach (string subdir in Directory.GetDirectories(dir))
            {
                if (FileExistsRecursive(subdir, fileType))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// On first expansion the placeholder is removed and replaced by this folder's subfolders
        /// that have an .rfa somewhere beneath them; later expansions find real children and do
        /// nothing.
        /// </summary>
        private void folder_Expanded(object sender, RoutedEventArgs e)
        {
            TreeViewItem item = (TreeViewItem)sender;

            if (item.Items.Count == 1 && item.Items[0] == dummyNode)
            {
                item.Items.Clear();
                // Any error while reading, such as an unreadable folder, is ignored; the
                // placeholder is already gone, so the node stays empty and is not retried.
                try
                {
                    DirectoryInfo info = new DirectoryInfo(item.Tag.ToString());
                    // Sorts by first character only; OrderBy is stable, so names sharing a first
                    // letter keep the order GetDirectories returned.
                    List<string> details = info.GetDirectories().Select(x => x.Name).OrderBy(x => x[0]).ToList();
                    foreach (string det in details)
                    {
                        TreeViewItem subitem = new TreeViewItem();
                        subitem.Header = det;
                        // Child paths are built from the parent's Tag, so every node's Tag holds a
                        // full path for GetFullPath to read.
                        subitem.Tag = item.Tag.ToString() + "\\" + det;
                        subitem.FontWeight = FontWeights.Normal;
                        subitem.Items.Add(dummyNode);
                        subitem.Expanded += new RoutedEventHandler(folder_Expanded);
                        List<string> rfaFiles = new List<string>();
                        rfaFiles.AddRange(Directory.GetFiles(item.Tag.ToString() + "\\" + det, "*.rfa", SearchOption.AllDirectories));
                        if (rfaFiles.Count == 0) { }
                        else
                        {
                            item.Items.Add(subitem);
                        }
                    }
                }
                catch (Exception)
                {

                }
            }
        }

        /// <summary>
        /// Walks up the visual tree, not the logical one, and returns the nearest enclosing
        /// TreeViewItem, or null when none is found.
        /// </summary>
        private static TreeViewItem GetParentItem(TreeViewItem item)
        {
            DependencyObject parent = VisualTreeHelper.GetParent(item);
            while (parent != null)
            {
                if (parent is TreeViewItem) return (TreeViewItem)parent;
                parent = VisualTreeHelper.GetParent(parent);
            }
            return null;
        }

        /// <summary>
        /// Each node's full path is stored in Tag, so it is read back directly instead of being
        /// built from headers; a null node throws ArgumentNullException.
        /// </summary>
        public string GetFullPath(TreeViewItem node)
        {
            if (node == null) throw new ArgumentNullException();
            return Convert.ToString(node.Tag);
        }

        private void treeView1_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // With the clear-filter box ticked the filter is reset before listing, so a newly
            // selected folder shows all its families.
            if (ClearFlt.IsChecked == true)
            {
                Filt.Text = "";
            }
            TreeView tree = (TreeView)sender;
            // SelectedItem is the TreeViewItem itself because nodes are added as containers rather
            // than data items.
            TreeViewItem selectedItem = (TreeViewItem)tree.SelectedItem;
            selectedFolder = GetFullPath(selectedItem);
            if (selectedFolder != "")
            {
                // Branding must run before listing, because chkbranding also sets ImagType and
                // DocType, which ListFamilyFiles uses to find tile images and documents.
                chkbranding(selectedFolder);
                string ftxt = Filt.Text;
                ListFamilyFiles(selectedFolder + "\\", ".rfa", ftxt);
            }
        }

        /// <summary>
        /// Looks for Resources\Settings.ini in the selected folder and then in each parent in turn;
        /// the nearest one found supplies branding plus the image, document and menu settings.
        /// Example: for C:\Lib\Doors\Wood it tries C:\Lib\Doors\Wood, C:\Lib\Doors, C:\Lib and
        /// finally C:. When none is found, the current values stay.
        /// </summary>
        private void chkbranding(string selectedFolder)
        {
            string[] folderNames = selectedFolder.Split(Path.DirectorySeparatorChar);
            int depth = folderNames.Length;

            bool searching = true;
            string brandingFolder = "";

            // depth is how many leading path segments are rejoined; each pass drops one, removing
            // the last folder name.
            while (searching && depth > 0)
            {
                brandingFolder = "";
                for (int i = 0; i < depth; i++)
                {
                    if (brandingFolder == "")
                    {
                        brandingFolder = folderNames[i];
                    }
                    else
                    {
                        brandingFolder = brandingFolder + "\\" + folderNames[i];
                    }
                }
                
                if (System.IO.File.Exists(brandingFolder + "\\Resources\\Settings.ini"))
                {
                    searching = false;
                    break;
                }
                depth--;
            }
            if (searching == false)
            {



                Inifile _ini = new Inifile(brandingFolder + "\\Resources\\Settings.ini");

                company.Text = _ini.IniReadValue("Branding", "CompanyName");
                Address1.Text = _ini.IniReadValue("Branding", "Address1");
                Address2.Text = _ini.IniReadValue("Branding", "Address2");
                Address3.Text = _ini.IniReadValue("Branding", "Address3");
                Telephone.Text = "Telephone: " + _ini.IniReadValue("Branding", "Phone");
                string _imgtype = _ini.IniReadValue("Settings", "ImgType");
                string _doctype = _ini.IniReadValue("Settings", "DocType");
                string _hidemnu = _ini.IniReadValue("Settings", "HideMnu");
                string website = _ini.IniReadValue("Branding", "Website");
                // An empty or relative Website leaves the link without a target.
                hyp.NavigateUri = Uri.TryCreate(website, UriKind.Absolute, out Uri websiteUri) ? websiteUri : null;
                hyptxt.Text = website;
                // These values are shared through MyVars1.singleton, so later listings and clicks
                // use the settings of the most recently found Settings.ini.
                MyVars1.singleton.HideMnu = _hidemnu;
                MyVars1.singleton.ImagType = _imgtype;
                MyVars1.singleton.DocType = _doctype;
                MyVars1.singleton.FamilyNameIniPath = brandingFolder;

                string _imageFile = brandingFolder + "\\Resources\\companylogo.png";
                imgTitle.Source = new BitmapImage(new Uri(_imageFile));
                // Unlike the Loaded handler, this also shows the menu again when the setting is
                // not true, so moving to another branded folder can bring it back.
                if (MyVars1.singleton.HideMnu == "true")
                {
                    Mnu.Visibility = Visibility.Collapsed;
                }
                else
                {
                    Mnu.Visibility = Visibility.Visible;
                }
            }
        }

        private void stackpanel_MouseLeave(object sender, MouseEventArgs e)
        {
            // OverrideCursor applies to the whole application, so leaving a tile clears it.
            System.Windows.Input.Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// The hand cursor applies to the whole application until MouseLeave clears it.
        /// </summary>
        private void stackpanel_MouseEnter(object sender, MouseEventArgs e)
        {
            System.Windows.Input.Mouse.OverrideCursor = Cursors.Hand;
        }

        /// <summary>
        /// The file name is the text of the last TextBlock in the tile's StackPanel. If a .rnm file
        /// named after that text exists in the selected folder, its first line replaces the name
        /// used for the .rfa path and the request.
        /// </summary>
        private void ImageName_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {



            var panel = (sender as StackPanel).Children;
            string fileName = "";
            foreach (var c in panel)
            {
                if (c is TextBlock)
                {
                    TextBlock tb = c as TextBlock;
                    fileName = tb.Text;
                }
            }

            //Renames
            if (System.IO.File.Exists(selectedFolder + "\\" + fileName + ".rnm"))
            {
                using (StreamReader file =
                  new StreamReader(selectedFolder + "\\" + fileName + ".rnm"))
                {

                    fileName = file.ReadLine();
                    file.DiscardBufferedData();
                    file.Close();
                }
            }


            // The request handler reads these values, so they must be set before MakeRequest.
            // FamilyFile gets the full .rfa path and FamilyPath gets the folder.
            MyVars1.singleton._family_folder = selectedFolder;
            MyVars1.singleton._family_name = fileName;

            //Copy Path
            MyVars1.singleton.FamilyName = fileName;
            MyVars1.singleton.FamilyPath = selectedFolder;
            MyVars1.singleton.FamilyFile = selectedFolder + "\\" + fileName + ".rfa";
            // Captured at click time in screen pixels, together with the family values.
            MyVars1.singleton.mPoint = System.Windows.Forms.Cursor.Position;

            // Only queued; the handler acts on the Select request when Revit runs it, after this
            // method returns.
            MakeRequest(RequestId.Select);

        }

        /// <summary>
        /// Opens the file that shares the tile's name and has the DocType extension, but only when
        /// FileAssociationInfo reports that extension as existing and the file is present.
        /// </summary>
        private void ImageName_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            var panel = (sender as StackPanel).Children;
            string fileName = "";
            foreach (var c in panel)
            {
                if (c is TextBlock)
                {
                    TextBlock tb = c as TextBlock;
                    fileName = tb.Text;
                }
            }

            FileAssociationInfo fai = new FileAssociationInfo(MyVars1.singleton.DocType);
            if (fai.Exists)
            {
                string docPath = selectedFolder + "\\" + fileName + MyVars1.singleton.DocType;
                if (File.Exists(docPath))
                {
                    // Process.Start with a document path opens it in the application the shell
                    // associates with it.
                    Process.Start(docPath);
                }
                else
                {
                    TaskDialog.Show("Error", "File " + docPath + " not found.");
                }
            }
            else
            {
                TaskDialog.Show("Error", "No association for file type " + MyVars1.singleton.DocType);
            }

        }



        /// <summary>
        /// Re-lists the current folder with the filter text as typed; nothing happens before a
        /// folder is selected.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (selectedFolder != "")
            {
                string ftxt = Filt.Text;
                ListFamilyFiles(selectedFolder + "\\", ".rfa", ftxt);
            }

        }

        private string _InstallPath()
        {
            string PathName = "";
            PathName = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase);
            if (PathName.StartsWith("file:\\")) PathName = PathName.Substring("file:\\".Length);

            return PathName;
        }



        /// <summary>
        /// Lists only the folder's own files, not its subfolders, keeping those whose path contains
        /// fileType; a non-empty filter also requires the full path to contain the filter text,
        /// ignoring case. Each tile's picture is the same-named file with the ImagType extension or
        /// missing.png, and its second icon and tooltip depend on whether a DocType file exists.
        /// </summary>
        private void ListFamilyFiles(string dir, string fileType, string Filttxt)
        {
            string installpath = _InstallPath();
            string tiptxt = "";

            // A fresh list on every call, so tiles from the previously listed folder never remain.
            Items = new List<Item>();
            foreach (string f in Directory.GetFiles(dir))
            {
                if (f.Contains(fileType))
                {
                    if (Filttxt == "")
                    {

                        string name = Path.GetFileNameWithoutExtension(f);
                        string fpath = Path.GetDirectoryName(f) + "\\" + name;
                        string imgscr = "";
                        string docscr = "";
                        // ImagType is appended to the path without its .rfa extension; for
                        // example, with ImagType .png, C:\Lib\Single.rfa checks C:\Lib\Single.png.
                        if (File.Exists(fpath + MyVars1.singleton.ImagType))
                        {
                            imgscr = fpath + MyVars1.singleton.ImagType;
                        }
                        else
                        {
                            imgscr = installpath + "\\Resources\\missing.png";
                        }

                        if (File.Exists(fpath + MyVars1.singleton.DocType))
                        {
                            docscr = installpath + "\\Resources\\info.png";
                            tiptxt = "Left click to place" + System.Environment.NewLine + "Right click for info";
                        }
                        else
                        {
                            docscr = installpath + "\\Resources\\blank.png";
                            tiptxt = "Left click to place";
                        }

                        //Renames
                        if (File.Exists(fpath + ".snm"))
                        {
                            using (StreamReader file =
                              new StreamReader(fpath + ".snm"))
                            {

                                name = file.ReadLine();
                                file.DiscardBufferedData();
                                file.Close();
                            }
                        }

                        Item _itm = new Item();
                        _itm.Name = name;
                        _itm.Tip = tiptxt;
                        _itm.PictureID = imgscr;
                        _itm.PictureIDover = docscr;

                        Items.Add(_itm);
                    }
                    else
                    {
                        // Case-insensitive substring match of the filter against the whole file
                        // path.
                        if (f.ToLower().Contains(Filttxt.ToLower()))
                        {
                            string name = Path.GetFileNameWithoutExtension(f);
                            string fpath = Path.GetDirectoryName(f) + "\\" + name;
                            string imgscr = "";
                            string docscr = "";
                            if (File.Exists(fpath + MyVars1.singleton.ImagType))
                            {
                                imgscr = fpath + MyVars1.singleton.ImagType;
                            }
                            else
                            {
                                imgscr = installpath + "\\Resources\\missing.png";
                            }

                            if (File.Exists(fpath + MyVars1.singleton.DocType))
                            {
                                docscr = installpath + "\\Resources\\info.png";
                                tiptxt = "Left click to place" + System.Environment.NewLine + "Right click for info";
                            }
                            else
                            {
                                docscr = installpath + "\\Resources\\blank.png";
                                tiptxt = "Left click to place";
                            }

                            Item _itm = new Item();
                            _itm.Name = name;
                            _itm.Tip = tiptxt;
                            _itm.PictureID = imgscr;
                            _itm.PictureIDover = docscr;
                            Items.Add(_itm);
                        }
                    }
                }
            }
            // ItemsSource is reassigned and refreshed because a plain List raises no change
            // notifications for the list box.
            ListBoxConverter.ItemsSource = Items;
            ListBoxConverter.Items.Refresh();
        }

        /// <summary>
        /// Opens the branding website with the system's default handler for the URI.
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(e.Uri.ToString());
        }

        /// <summary>
        /// Clears the filter first, so the whole folder is listed again.
        /// </summary>
        private void button1_Click(object sender, RoutedEventArgs e)
        {
            if (selectedFolder != "")
            {
                Filt.Text = "";
                string ftxt = Filt.Text;
                ListFamilyFiles(selectedFolder + "\\", ".rfa", ftxt);
            }
        }
    }
}
