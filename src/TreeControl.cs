using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

// The tree list's row style and the InPlaceTextBox template stand in Themes/Generic.xaml.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

/// <summary>
/// Lists the children of Root and, under each expanded node, its children, in tree order.
/// </summary>
public sealed class TreeControl : ListView
{
    public static readonly DependencyProperty RootProperty = DependencyProperty.Register(
        nameof(Root), typeof(NodeItem), typeof(TreeControl), new PropertyMetadata(null, (d, e) => ((TreeControl)d).Relist()));

    private readonly List<NodeItem> watched = new List<NodeItem>();

    public NodeItem Root
    {
        get => (NodeItem)this.GetValue(RootProperty);
        set => this.SetValue(RootProperty, value);
    }

    protected override DependencyObject GetContainerForItemOverride() => new TreeItemView();

    protected override bool IsItemItsOwnContainerOverride(object item) => item is TreeItemView;

    /// <summary>
    /// Lists the rows again, watching each listed node for a change of its children or IsExpanded.
    /// The new list replaces the old one whole, so the rows are made once, not once a node.
    /// </summary>
    private void Relist()
    {
        var selected = this.SelectedItem;
        foreach (var node in this.watched)
        {
            node.Children.CollectionChanged -= this.OnChildrenChanged;
            node.PropertyChanged -= this.OnNodePropertyChanged;
        }
        this.watched.Clear();
        var rows = new List<NodeItem>();
        if (this.Root != null)
        {
            this.Watch(this.Root);
            this.Add(rows, this.Root.Children);
        }
        this.ItemsSource = rows;
        this.SelectedItem = selected;
    }

    private void Add(List<NodeItem> rows, IEnumerable<NodeItem> nodes)
    {
        foreach (var node in nodes)
        {
            rows.Add(node);
            this.Watch(node);
            if (node.IsExpanded)
            {
                this.Add(rows, node.Children);
            }
        }
    }

    private void Watch(NodeItem node)
    {
        this.watched.Add(node);
        node.Children.CollectionChanged += this.OnChildrenChanged;
        node.PropertyChanged += this.OnNodePropertyChanged;
    }

    private void OnChildrenChanged(object sender, NotifyCollectionChangedEventArgs e) => this.Relist();

    private void OnNodePropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(NodeItem.IsExpanded))
        {
            this.Relist();
        }
    }
}

/// <summary>
/// The row of the tree list; its DataContext is its NodeItem. F2 edits the item's text in an
/// InPlaceTextBox over the row.
/// </summary>
public sealed class TreeItemView : ListViewItem
{
    private Popup editor;

    public TreeItemView() => this.DataContextChanged += this.OnDataContextChanged;

    public NodeItem GetItem() => this.DataContext as NodeItem;

    protected override AutomationPeer OnCreateAutomationPeer() => new TreeItemAutomationPeer(this);

    protected override void OnKeyDown(KeyEventArgs e)
    {
        if (e.Key == Key.F2 && this.GetItem() != null)
        {
            this.GetItem().IsEditing = true;
            e.Handled = true;
            return;
        }
        base.OnKeyDown(e);
    }

    private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        if (e.OldValue is NodeItem oldItem)
        {
            oldItem.PropertyChanged -= this.OnItemPropertyChanged;
        }
        if (e.NewValue is NodeItem newItem)
        {
            newItem.PropertyChanged += this.OnItemPropertyChanged;
        }
    }

    private void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName != nameof(NodeItem.IsEditing))
        {
            return;
        }
        var editing = ((NodeItem)sender).IsEditing;
        if (editing && this.editor == null)
        {
            var box = new InPlaceTextBox();
            box.SetOwner(this);
            this.editor = new Popup { PlacementTarget = this, Placement = PlacementMode.Relative, Width = this.ActualWidth, Child = box, IsOpen = true };
        }
        else if (!editing && this.editor != null)
        {
            this.editor.IsOpen = false;
            this.editor = null;
        }
    }
}
