using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

/// <summary>
/// A node of the tree list. Its row shows it at its Level, with an expander while it has children.
/// </summary>
public class NodeItem : INotifyPropertyChanged
{
    private NodeItem parent;
    private bool isExpanded;
    private bool isEditing;

    public NodeItem()
    {
        this.Children = new NodeCollection(this);
        this.Children.CollectionChanged += (sender, e) => this.PropertyChange(nameof(this.ShowExpander));
    }

    public event PropertyChangedEventHandler PropertyChanged;

    public NodeItem Parent
    {
        get => this.parent;
        internal set
        {
            this.parent = value;
            this.PropertyChange(nameof(this.Parent));
            this.PropertyChange(nameof(this.Level));
        }
    }

    public NodeCollection Children { get; }

    public bool IsExpanded
    {
        get => this.isExpanded;
        set
        {
            this.isExpanded = value;
            this.PropertyChange(nameof(this.IsExpanded));
        }
    }

    public bool IsEditing
    {
        get => this.isEditing;
        set
        {
            this.isEditing = value;
            this.PropertyChange(nameof(this.IsEditing));
        }
    }

    public bool ShowExpander => this.Children.Count > 0;

    /// <summary>
    /// The root is at -1, so the nodes that the tree list shows at its top are at 0.
    /// </summary>
    public int Level => this.parent == null ? -1 : this.parent.Level + 1;

    public virtual string GetEditText() => this.ToString();

    public virtual bool TrySetEditText(string text) => false;

    public void PropertyChange(string name) => this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
}

/// <summary>
/// The children of a node: each item it takes gets the node as its Parent, and loses it when let go.
/// </summary>
public sealed class NodeCollection : ObservableCollection<NodeItem>
{
    private readonly NodeItem owner;

    public NodeCollection(NodeItem owner) => this.owner = owner;

    /// <summary>
    /// Takes the items in order and tells of them once, as a reset, rather than once an item.
    /// </summary>
    public void AddRange(IEnumerable<NodeItem> items)
    {
        foreach (var item in items)
        {
            item.Parent = this.owner;
            this.Items.Add(item);
        }
        this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.Count)));
        this.OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
        this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
    }

    protected override void InsertItem(int index, NodeItem item)
    {
        item.Parent = this.owner;
        base.InsertItem(index, item);
    }

    protected override void RemoveItem(int index)
    {
        this[index].Parent = null;
        base.RemoveItem(index);
    }

    protected override void ClearItems()
    {
        foreach (var item in this)
        {
            item.Parent = null;
        }
        base.ClearItems();
    }
}
