/*
 * A TextBox for editing an item in place. Once loaded, it fills itself with the edit text of the
 * NodeItem that its owning TreeItemView returns, takes focus and selects all of the text. Return,
 * or losing focus while the item is still editing, commits the text through OnExit. Escape ends
 * editing without committing. SetOwner must be called before the box loads or handles keys,
 * because each of these paths reaches the item through the owner.
 */
using System.Windows;
using System.Windows.Controls;

internal sealed class InPlaceTextBox : TextBox
{
    private TreeItemView owner;

    static InPlaceTextBox() => 
        FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
            typeof(InPlaceTextBox), 
            new FrameworkPropertyMetadata(typeof(InPlaceTextBox)));
    
    public InPlaceTextBox() => this.Loaded += this.OnLoaded;

    public TreeItemView GetOwner() => this.owner;

    public void SetOwner(TreeItemView owner)
        => this.owner = owner;

    public NodeItem GetEditItem() =>
        this.GetOwner().GetItem();

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        var selectedItem = this.GetEditItem();
        this.Text = selectedItem.GetEditText();
        this.Focus();
        this.SelectAll();
    }

    protected override void OnKeyDown(System.Windows.Input.KeyEventArgs e)
    {
        if (e.Key == System.Windows.Input.Key.Return)
        {
            OnExit();
        }
        else if (e.Key == System.Windows.Input.Key.Escape)
        {
            this.GetEditItem().IsEditing = false;
        }
    }

    protected override void OnLostKeyboardFocus(System.Windows.Input.KeyboardFocusChangedEventArgs e)
    {
        if (this.GetEditItem().IsEditing)
        {
            this.OnExit();
        }
    }

    /// <summary>
    /// Guards OnExit against being entered again while it is running, for example through the
    /// focus-loss handler.
    /// </summary>
    bool exiting;
    void OnExit()
    {
        if (!this.exiting)
        {
            this.exiting = true;
            var selectedItem = this.GetEditItem();
            selectedItem.IsEditing = false;
            // If the item rejects the text, focus moves back to the owning view.
            if (!selectedItem.TrySetEditText(this.Text))
            {
                this.GetOwner().Focus();
            }
            selectedItem.PropertyChange(StringDecoder.GetString(1451456750));
            this.exiting = false;
        }
    }
}
