// Stands in for the maker's tree view control: shows an XML element tree.
using System.Windows.Controls;
using System.Xml.Linq;

namespace Quavoria.WpfTools.Treeview
{
  public partial class TreeViewUc : UserControl
  {
    public TreeViewUc()
    {
      InitializeComponent();
    }

    /// <summary>
    /// Shows each element with its name and attributes.
    /// </summary>
    public void ShowTree(XElement root)
    {
      m_treeView.Items.Clear();
      m_treeView.Items.Add(CreateItem(root));
    }

    private static TreeViewItem CreateItem(XElement element)
    {
      TreeViewItem item = new TreeViewItem { Header = element.Name + " " + string.Join(" ", element.Attributes()) };
      foreach (XElement child in element.Elements())
        item.Items.Add(CreateItem(child));
      return item;
    }
  }
}
