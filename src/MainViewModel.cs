/*
 * Backs the mod-ordering window: the constructor loads the game's plugins into an observable list
 * of items, each with up and down commands bound to its mod. Moves swap an item with its neighbour
 * only when that neighbour is reorderable. Save writes the list's current order and then runs
 * Close, which raises the handlers added through AddClosed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using Microsoft.Expression.Interactivity.Core;

public sealed class MainViewModel : DependencyObject, INotifyPropertyChanged
{
    private readonly ObservableCollection<ModListItem> modEntryCollection;

    /// <summary>
    /// Lets the move commands, which capture only the mod, find its list item; it is filled once in
    /// the constructor.
    /// </summary>
    private readonly Dictionary<ModInfo, ModListItem>
        modToModEntryViewMap;

    private readonly ProductInstall game;

    private EventHandler handlerClose;

    private PropertyChangedEventHandler handlerPropertyChanged;

    private ICommand commandClose;

    private ICommand commandSave;

    private ModListViewModel modsListViewModel;

    public MainViewModel(ProductInstall game)
    {
        this.game = game;
        var mods = PluginInstaller.LoadPlugins(this.game);

        this.modEntryCollection = new ObservableCollection<ModListItem>();
        this.modToModEntryViewMap = new Dictionary<ModInfo, ModListItem>();

        foreach (var mod in mods)
        {
            // Each iteration's lambdas capture that iteration's mod, so every item's commands move
            // only its own entry.
            ICommand commandMoveDown = new ActionCommand(() => this.MoveDownMod(mod));
            ICommand commandMoveUp = new ActionCommand(() => this.MoveUpMod(mod));
            var modEntry = new ModListItem(mod, commandMoveUp, commandMoveDown);
            this.modEntryCollection.Add(modEntry);

            // Dictionary.Add throws if the same mod appears twice among the loaded plugins.
            this.modToModEntryViewMap.Add(mod, modEntry);
        }

        this.ModsListViewModel = new ModListViewModel(this.modEntryCollection);

        this.CommandClose = new ActionCommand(this.ExecuteCommandClose);
        this.CommandSave = new ActionCommand(this.ExecuteCommandSave);
    }

    /// <summary>
    /// Adds without a lock: builds a combined delegate from a snapshot and swaps it in only if the
    /// field still holds that snapshot, retrying otherwise, so a concurrent add or remove is not
    /// lost.
    /// </summary>
    public void AddClosed(EventHandler value)
    {
        EventHandler handlerClose = this.handlerClose;
        EventHandler comparand;
        do
        {
            comparand = handlerClose;
            EventHandler combined = (EventHandler)Delegate.Combine(comparand, value);
            handlerClose =
                System.Threading.Interlocked.CompareExchange(ref this.handlerClose, combined, comparand);
        }
        while ((object)handlerClose != (object)comparand);
    }

    /// <summary>
    /// Same retry loop; Delegate.Remove returns the list unchanged when value is not in it.
    /// </summary>
    public void RemoveClosed(EventHandler value)
    {
        EventHandler handlerClose = this.handlerClose;
        EventHandler comparand;
        do
        {
            comparand = handlerClose;
            EventHandler remaining = (EventHandler)Delegate.Remove(comparand, value);
            handlerClose =
                System.Threading.Interlocked.CompareExchange(ref this.handlerClose, remaining, comparand);
        }
        while ((object)handlerClose != (object)comparand);
    }

    /// <summary>
    /// Same compare-and-swap loop as AddClosed and RemoveClosed, applied to the property-changed
    /// handlers.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged
    {
        add
        {
            PropertyChangedEventHandler handlerPropertyChanged = this.handlerPropertyChanged;
            PropertyChangedEventHandler comparand;
            do
            {
                comparand = handlerPropertyChanged;
                PropertyChangedEventHandler combined =
                    (PropertyChangedEventHandler)Delegate.Combine(comparand, value);
                handlerPropertyChanged =
                    System.Threading.Interlocked.CompareExchange(
                        ref this.handlerPropertyChanged,
                        combined,
                        comparand);
            }
            while ((object)handlerPropertyChanged != (object)comparand);
        }

        remove
        {
            PropertyChangedEventHandler handlerPropertyChanged = this.handlerPropertyChanged;
            PropertyChangedEventHandler comparand;
            do
            {
                comparand = handlerPropertyChanged;
                PropertyChangedEventHandler remaining =
                    (PropertyChangedEventHandler)Delegate.Remove(comparand, value);
                handlerPropertyChanged =
                    System.Threading.Interlocked.CompareExchange(
                        ref this.handlerPropertyChanged,
                        remaining,
                        comparand);
            }
            while ((object)handlerPropertyChanged != (object)comparand);
        }
    }

    public string ApplicationTitle => this.game.Title;

    public ICommand CommandClose
    {
        get
        {
            return this.commandClose;
        }

        private set
        {
            this.commandClose = value;
        }
    }

    public ICommand CommandSave
    {
        get
        {
            return this.commandSave;
        }

        private set
        {
            this.commandSave = value;
        }
    }

    public ModListViewModel ModsListViewModel
    {
        get
        {
            return this.modsListViewModel;
        }

        private set
        {
            this.modsListViewModel = value;
        }
    }

    protected void OnPropertyChanged(string propertyName)
    {
        // Copying the field first means a handler removed on another thread between the null check
        // and the call cannot cause a null invocation.
        PropertyChangedEventHandler handlerPropertyChanged = this.handlerPropertyChanged;
        if (handlerPropertyChanged == null)
        {
            return;
        }

        handlerPropertyChanged(this, new PropertyChangedEventArgs(propertyName));
    }

    private void ExecuteCommandClose()
    {
        EventHandler handlerClose = this.handlerClose;
        if (handlerClose == null)
        {
            return;
        }

        handlerClose(this, EventArgs.Empty);
    }

    private void ExecuteCommandSave()
    {
        // The order saved is the collection's order at this moment, as rearranged by the move
        // commands.
        ItemStore.SaveModOrder(this.game, this.modEntryCollection.Select(entry => entry.Mod));
        // Close runs only after saving; if SaveModOrder throws, the window's Closed handlers are
        // not raised.
        this.CommandClose.Execute(null);
    }

    private void MoveDownMod(ModInfo mod)
    {
        var modEntry = this.modToModEntryViewMap[mod];
        var index = this.modEntryCollection.IndexOf(modEntry);

        if (index == this.modEntryCollection.Count - 1)
        {
            // at the end of list already
            return;
        }

        if (!this.modEntryCollection[index + 1].IsReorderable)
        {
            // not reorderable by user
            return;
        }

        // Remove, then reinsert one slot later: for [A, B, C], moving A finds index 0, leaves [B,
        // C] after removal, then gives [B, A, C].
        this.modEntryCollection.RemoveAt(index);
        index++;
        this.modEntryCollection.Insert(index, modEntry);
    }

    private void MoveUpMod(ModInfo mod)
    {
        var modEntry = this.modToModEntryViewMap[mod];
        var index = this.modEntryCollection.IndexOf(modEntry);

        if (index == 0)
        {
            // at start of list already
            return;
        }

        if (!this.modEntryCollection[index - 1].IsReorderable)
        {
            // not reorderable by user
            return;
        }

        // Mirrors MoveDownMod: for [A, B, C], moving C removes at 2 and reinserts at 1, giving [A,
        // C, B].
        this.modEntryCollection.RemoveAt(index);
        index--;
        this.modEntryCollection.Insert(index, modEntry);
    }
}
