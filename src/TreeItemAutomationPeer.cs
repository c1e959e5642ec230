/*
 * Exposes a TreeItemView to UI Automation as a tree item with the expand/collapse pattern, reading
 * its state from the NodeItem in the view's DataContext. It raises a state-change event when that
 * item's IsExpanded changes, and follows DataContext swaps so it listens only to the current
 * NodeItem. Alongside it are a data-free marker attribute and a Control subclass that points WPF
 * at its own default style. A ScopeAttribute stores a TrayTarget and TrayArg flags, defaulting to
 * Both and PrefixText|SuffixText.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;

[AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter)]
public sealed class NoLoggingAttribute : Attribute
{
}

public class ThemedControl : Control
{
    static ThemedControl()
    {
        // Overriding the default style key makes WPF look up the theme style keyed by
        // ThemedControl; without it the control would get Control's default style.
        FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ThemedControl), new FrameworkPropertyMetadata(typeof(ThemedControl)));
    }
}

internal sealed class TreeItemAutomationPeer : FrameworkElementAutomationPeer, IExpandCollapseProvider
{
    /// <summary>
    /// Subscribes to DataContextChanged and also to a NodeItem that is already set, because
    /// DataContextChanged does not fire for a value assigned before the peer existed.
    /// </summary>
    internal TreeItemAutomationPeer(TreeItemView ownerNode) : base(ownerNode)
    {
        GetWrapper().DataContextChanged += OnOwnerDataContextChanged;
        if (GetWrapper().DataContext is NodeItem ownerWrapper)
        {
            ownerWrapper.PropertyChanged += OnOwnerWrapperPropertyChanged;
        }
    }
    private TreeItemView GetWrapper() => (TreeItemView)Owner;

    #region IExpandCollapseProvider Members

    public void Collapse()
    {
    }

    public void Expand()
    {
    }

    /// <summary>
    /// Read from the NodeItem rather than the visual: a missing item or a hidden expander gives
    /// LeafNode, and otherwise IsExpanded picks Expanded or Collapsed.
    /// </summary>
    public ExpandCollapseState ExpandCollapseState
    {
        get
        {
            var ownerWrapper = GetWrapper().DataContext as NodeItem;

            // Verify that the data item isn't a leaf node.
            if (ownerWrapper == null || !ownerWrapper.ShowExpander)
            {
                return ExpandCollapseState.LeafNode;
            }
            // Return the expanded/collapsed state of the item.
            else if (!ownerWrapper.IsExpanded)
            {
                return ExpandCollapseState.Collapsed;
            }
            else
            {
                return ExpandCollapseState.Expanded;
            }
        }
    }

    #endregion

    #region FrameworkElementAutomationPeer Overrides

    protected override AutomationControlType GetAutomationControlTypeCore() => AutomationControlType.TreeItem;

    /// <summary>
    /// Returning this peer for ExpandCollapse lets automation clients reach the provider members
    /// above; other patterns fall back to the base peer.
    /// </summary>
    public override Object GetPattern(PatternInterface pattern)
    {
        if (pattern == PatternInterface.ExpandCollapse)
            return this;

        return base.GetPattern(pattern);
    }

    #endregion

    #region Event Handlers

    /// <summary>
    /// Only IsExpanded changes on items with children raise the event. The previous value is not
    /// stored, so the old state is taken as the opposite of the new one: IsExpanded becoming true
    /// reports Collapsed to Expanded.
    /// </summary>
    private void OnOwnerWrapperPropertyChanged(Object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName != nameof(NodeItem.IsExpanded))
            return;
        if (!(sender is NodeItem ownerWrapper) || ownerWrapper.Children.Count == 0)
            return;

        // Raise ExpandCollapseState changed event.
        var isExpanded = ownerWrapper.IsExpanded;
        ExpandCollapseState oldState = !isExpanded ? ExpandCollapseState.Expanded : ExpandCollapseState.Collapsed;
        ExpandCollapseState newState = isExpanded ? ExpandCollapseState.Expanded : ExpandCollapseState.Collapsed;
        RaisePropertyChangedEvent(ExpandCollapsePatternIdentifiers.ExpandCollapseStateProperty, oldState, newState);
    }

    /// <summary>
    /// Moves the property subscription from the old NodeItem to the new one, so the peer stops
    /// hearing a detached item and does not miss the current one.
    /// </summary>
    private void OnOwnerDataContextChanged(Object sender, DependencyPropertyChangedEventArgs e)
    {
        if (e.OldValue is NodeItem oldWrapper)
        {
            oldWrapper.PropertyChanged -= OnOwnerWrapperPropertyChanged;
        }
        if (e.NewValue is NodeItem newWrapper)
        {
            newWrapper.PropertyChanged += OnOwnerWrapperPropertyChanged;
        }
    }
    #endregion
}

public enum TrayTarget
{
    Both
}

/// <summary>
/// Each member is a distinct power of two so they combine; PrefixText|SuffixText equals 3, the
/// default the constructors below use.
/// </summary>
[Flags]
public enum TrayArg
{
    PrefixText = 1,
    SuffixText = 2
}

[AttributeUsage(AttributeTargets.All)]
public sealed class ScopeAttribute : Attribute
{
    private readonly TrayTarget mTarget;
    private readonly TrayArg mOption;

    /// <summary>
    /// Parameterless form: target Both with both flags set (value 3).
    /// </summary>
    public ScopeAttribute()
        : this(TrayTarget.Both, TrayArg.PrefixText | TrayArg.SuffixText)
    {
    }

    /// <summary>
    /// Constructor for overloading the attribute with custom <see cref="TrayTarget"/>.
    /// </summary>
    public ScopeAttribute(TrayTarget inTarget) : this(inTarget, TrayArg.PrefixText | TrayArg.SuffixText)
    {
    }

    /// <summary>
    /// Constructor for overloading the attribute with custom <see cref="TrayArg"/>.
    /// </summary>
    public ScopeAttribute(TrayArg inProp) : this(TrayTarget.Both, inProp)
    {
    }

    /// <summary>
    /// Constructor for overloading the attribute with custom <see cref="TrayTarget"/> and <see cref="TrayArg"/>.
    /// </summary>
    public ScopeAttribute(TrayTarget inTarget, TrayArg inProp)
    {
        mTarget = inTarget;
        mOption = inProp;
    }

    /// <summary>
    /// Returns the selected <see cref="TrayTarget"/>.
    /// </summary>
    public TrayTarget GetTarget() => mTarget;

    /// <summary>
    /// Returns the selected <see cref="TrayArg"/>.
    /// </summary>
    public TrayArg GetLevel() => mOption;
}
