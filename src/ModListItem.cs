/*
 * Exposes one ModInfo as a bindable list row. Most properties read straight from the mod on every
 * get and raise no change notification. IsEnabled keeps its own copy, writes changes through to
 * the mod and notifies the view, while the move commands are supplied by the owner and stored as
 * given.
 */
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;

public sealed class ModListItem : DependencyObject, INotifyPropertyChanged
{
    private bool isEnabled;
    private ModInfo mod;
    private ICommand commandMoveDown;
    private ICommand commandMoveUp;

    public ModListItem(ModInfo mod, ICommand moveUp, ICommand moveDown)
    {
        this.mod = mod;
        // Goes through the setter: since isEnabled starts false, an enabled mod is written back as
        // true, and a disabled one returns early.
        this.IsEnabled = this.mod.IsEnabled;
        this.CommandMoveUp = moveUp;
        this.CommandMoveDown = moveDown;
    }

    public event PropertyChangedEventHandler PropertyChanged;

    public string Author => this.mod.Author;

    public ICommand CommandMoveDown
    {
        get { return this.commandMoveDown; }
        private set { this.commandMoveDown = value; }
    }

    public ICommand CommandMoveUp
    {
        get { return this.commandMoveUp; }
        private set { this.commandMoveUp = value; }
    }

    public string DateUpdated => this.mod.DateUpdated;

    public string Version => this.mod.Version;

    public string Description => this.mod.Description;

    public string FileName => Path.GetFileName(this.mod.GetFilePath());

    public bool IsEnabled
    {
        get { return this.isEnabled; }

        set
        {
            if (value == this.isEnabled)
            {
                return;
            }

            this.isEnabled = value;
            // Writes through so that toggling the row changes the underlying mod, not just the
            // displayed value.
            this.mod.IsEnabled = value;

            this.OnPropertyChanged();
        }
    }

    /// <summary>
    /// Both flags are false for mods enabled by default, so such rows can be neither moved nor
    /// toggled.
    /// </summary>
    public bool IsReorderable => !this.mod.GetEnabledByDefault();

    public bool IsSwitchable => !this.mod.GetEnabledByDefault();

    public ModInfo Mod => this.mod;

    public string Size => FileFormat.FormatByteSize(this.mod.GetSize());

    public string Title => this.mod.Title;

    public string Type
    {
        get
        {
            // Any source other than the three listed is shown as "Local".
            switch (this.mod.GetSource())
            {
                case ModKind.Vanilla:
                    return @"Vanilla";

                case ModKind.Official:
                    return @"Official";

                case ModKind.Workshop:
                    return @"Workshop";

                default:
                    return @"Local";
            }
        }
    }

    protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
