/*
 * Holds several unrelated helpers. The first is a delta decoder that rebuilds a target stream from
 * an optional source stream and a delta stream. The others are a settings facade that forwards
 * calls through a session connection, an elevated self-restart, and dialog helpers that count open
 * modal windows to toggle a main-window overlay. There are also stream and XML helpers, a coloured
 * console logger, and a reader that pulls an XML manifest out of a zip into a ModInfo.
 * StreamMerger.Apply checks the streams, reads the header once, then decodes windows until the
 * delta ends. Each window is written to the target before the next is read, so later windows can
 * copy from earlier output.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using System.Xml.Serialization;
using App.Views;
using Ionic.Zip;

/// <summary>
/// Decodes one delta stream per instance; the code table and address decoder it holds may be
/// replaced by the header before any window is decoded.
/// </summary>
public sealed class StreamMerger
{
  private Stream delta;
  private Stream source;
  private Stream target;
  /// <summary>
  /// The two arguments are the near and same sizes, as ReadCustomCodeTable passes them; each window
  /// resets the decoder's input through SetInput.
  /// </summary>
  private LzDistanceDecoder addressCache = new LzDistanceDecoder(4, 3);
  /// <summary>
  /// Maps each opcode to two instructions; replaced only when the header carries a custom table.
  /// </summary>
  private EntryTable codeTable = EntryTable.Default;

  private StreamMerger(Stream source, Stream delta, Stream target)
  {
    this.source = source;
    this.delta = delta;
    this.target = target;
  }

  /// <summary>
  /// Source may be null, but then any window that asks for a source segment fails. Target must be
  /// readable and seekable because windows can read back segments already written to it.
  /// </summary>
  public static void Apply(Stream source, Stream delta, Stream target)
  {
    if (source != null && (!source.CanRead || !source.CanSeek))
      throw new ArgumentException(ResourceStrings.Get(-2135207310), ResourceStrings.Get(-2135207365));
    if (delta == null)
      throw new ArgumentNullException(ResourceStrings.Get(-2135207376));
    if (!delta.CanRead)
      throw new ArgumentException(ResourceStrings.Get(-2135206963));
    if (target == null)
      throw new ArgumentNullException(ResourceStrings.Get(-2135206938));
    if (!target.CanWrite || !target.CanRead || !target.CanSeek)
      throw new ArgumentException(ResourceStrings.Get(-2135206925), ResourceStrings.Get(-2135206977));
    new StreamMerger(source, delta, target).Run();
  }

  /// <summary>
  /// The header must be read first, since it can swap the code table and address decoder used by
  /// every window.
  /// </summary>
  private void Run()
  {
    this.ReadHeader();
    while (this.DecodeWindow())
    {
    }
  }

  /// <summary>
  /// Returns false only when the delta has no byte left where a window would start; a truncated
  /// window throws instead.
  /// </summary>
  private bool DecodeWindow()
  {
    int indicator = this.delta.ReadByte();
    if (indicator == -1)
      return false;
    int restorePosition = -1;
    // Bit 4 flags a checksum and is masked off; the low two bits pick the segment stream, so
    // indicator 6 means checksum plus a segment taken from the target.
    bool hasChecksum = (indicator & 4) == 4;
    indicator &= 251;
    Stream sourceStream;
    switch (indicator & 3)
    {
      case 0:
        sourceStream = null;
        break;
      case 1:
        if (this.source == null)
          throw new PatchException(ResourceStrings.Get(-2135206988));
        sourceStream = this.source;
        break;
      case 2:
        sourceStream = this.target;
        // Reading the segment moves the target position, so the write position is saved here and
        // restored below; the window output is then appended where the previous window ended.
        restorePosition = (int) this.target.Position;
        break;
      default:
        throw new PatchException(ResourceStrings.Get(-2135207159));
    }
    byte[] sourceData = null;
    int sourceLength = 0;
    if (sourceStream != null)
    {
      sourceLength = StreamReadHelpers.Read7BitEncodedInt(this.delta);
      int sourcePosition = StreamReadHelpers.Read7BitEncodedInt(this.delta);
      // Written as position > length minus size so the sum cannot overflow; a 100-byte segment at
      // 950 in a 1000-byte stream fails because 950 > 900.
      if (sourceLength < 0 || sourcePosition < 0 || sourcePosition > sourceStream.Length - sourceLength)
        throw new PatchException("Delta window source segment is out of range.");
      sourceStream.Position = sourcePosition;
      sourceData = StreamReadHelpers.ReadExactBytes(sourceStream, sourceLength);
      if (restorePosition != -1)
        sourceStream.Position = restorePosition;
    }
    // Read only to advance past this value; the length that follows is what sizes the output.
    StreamReadHelpers.Read7BitEncodedInt(this.delta);
    int targetLength = StreamReadHelpers.Read7BitEncodedInt(this.delta);
    if (targetLength < 0)
      throw new PatchException("Delta window target length is out of range.");
    byte[] targetData = new byte[targetLength];
    // A fixed-size stream over targetData, so output can never grow past targetLength; CheckRange
    // rejects oversize writes before they reach it.
    MemoryStream memoryStream = new MemoryStream(targetData, true);
    if (StreamReadHelpers.ReadSingleByte(this.delta) != 0)
      throw new PatchException(ResourceStrings.Get(-2135206663));
    int dataLength = StreamReadHelpers.Read7BitEncodedInt(this.delta);
    int instructionsLength = StreamReadHelpers.Read7BitEncodedInt(this.delta);
    int addressesLength = StreamReadHelpers.Read7BitEncodedInt(this.delta);
    if (dataLength < 0 || instructionsLength < 0 || addressesLength < 0)
      throw new PatchException("Delta window section length is out of range.");
    int expectedChecksum = 0;
    if (hasChecksum)
    {
      byte[] checksumBytes = StreamReadHelpers.ReadExactBytes(this.delta, 4);
      // Big-endian: bytes 00 00 01 02 give 258.
      expectedChecksum = checksumBytes[0] << 24 | checksumBytes[1] << 16 | checksumBytes[2] << 8 | checksumBytes[3];
    }
    // The three sections follow in this fixed order: data, then instructions, then addresses.
    byte[] data = StreamReadHelpers.ReadExactBytes(this.delta, dataLength);
    byte[] instructions = StreamReadHelpers.ReadExactBytes(this.delta, instructionsLength);
    byte[] addresses = StreamReadHelpers.ReadExactBytes(this.delta, addressesLength);
    int dataPosition = 0;
    MemoryStream instructionStream = new MemoryStream(instructions, false);
    this.addressCache.SetInput(addresses);
    while (true)
    {
      int opcode = instructionStream.ReadByte();
      if (opcode == -1)
        break;
      // Each opcode decodes to two table entries in order; either may be NoOp.
      for (int index = 0; index < 2; ++index)
      {
        TaggedValue instruction = this.codeTable[opcode, index];
        int size = instruction.GetSize();
        // A table size of 0 means the real size follows as a 7-bit encoded int in the instruction
        // stream.
        if (size == 0 && instruction.GetKind() != EntryKind.NoOp)
          size = StreamReadHelpers.Read7BitEncodedInt(instructionStream);
        if (instruction.GetKind() != EntryKind.NoOp)
          StreamMerger.CheckRange((int) memoryStream.Position, size, targetLength);
        switch (instruction.GetKind())
        {
          case EntryKind.NoOp:
            break;
          case EntryKind.Add:
            StreamMerger.CheckRange(dataPosition, size, data.Length);
            memoryStream.Write(data, dataPosition, size);
            dataPosition += size;
            break;
          case EntryKind.Copy:
            // Addresses span the source segment and then this window's output so far. With
            // sourceLength 100, address 40 copies from the segment, and address 130 copies from
            // targetData offset 30, which must lie below the current position.
            int address = this.addressCache.DecodeDistance((int) memoryStream.Position + sourceLength, instruction.GetMode());
            if (address < 0)
              throw new PatchException("Delta copy address is out of range.");
            if (sourceData != null && address < sourceData.Length)
            {
              StreamMerger.CheckRange(address, size, sourceData.Length);
              memoryStream.Write(sourceData, address, size);
            }
            else
            {
              address -= sourceLength;
              if (address < 0 || address >= memoryStream.Position)
                throw new PatchException("Delta copy address is out of range.");
              // When the copy ends before the write position it is one block write. Otherwise it
              // overlaps, and bytes are copied one at a time so newly written bytes are read
              // again: address 30 at position 31 with size 5 repeats byte 30 five times.
              if (address + size < memoryStream.Position)
              {
                memoryStream.Write(targetData, address, size);
              }
              else
              {
                for (int i = 0; i < size; ++i)
                  memoryStream.WriteByte(targetData[address++]);
              }
            }
            break;
          case EntryKind.Run:
            StreamMerger.CheckRange(dataPosition, 1, data.Length);
            // A run takes one byte from the data section and writes it size times.
            byte value = data[dataPosition++];
            for (int i = 0; i < size; ++i)
              memoryStream.WriteByte(value);
            break;
          default:
            throw new PatchException(ResourceStrings.Get(-2135206722));
        }
      }
    }
    // The window is written before the checksum test, so on a mismatch the target already holds
    // these bytes when the exception is thrown.
    this.target.Write(targetData, 0, targetLength);
    // The checksum is Adler-32 seeded with 1 over this window's output only.
    if (hasChecksum && Adler32.Update(1, targetData) != expectedChecksum)
      throw new PatchException(ResourceStrings.Get(-2135206832));
    return true;
  }

  /// <summary>
  /// Uses offset &gt; length - count to avoid overflow; offset 10, count 5 and length 12 fail
  /// because 10 &gt; 7.
  /// </summary>
  private static void CheckRange(int offset, int count, int length)
  {
    if (offset < 0 || count < 0 || offset > length - count)
      throw new PatchException("Delta instruction is out of range.");
  }

  /// <summary>
  /// The length read includes the two cache-size bytes, hence the subtraction. The table body is
  /// itself a delta against the default table's bytes. It is decoded by a separate nested Apply
  /// whose state does not touch this instance, and it must yield exactly 1536 bytes.
  /// </summary>
  private void ReadCustomCodeTable()
  {
    int length = StreamReadHelpers.Read7BitEncodedInt(this.delta) - 2;
    if (length < 0)
      throw new PatchException("Delta code table length is out of range.");
    int nearSize = StreamReadHelpers.ReadSingleByte(this.delta);
    int sameSize = StreamReadHelpers.ReadSingleByte(this.delta);
    byte[] tableDelta = StreamReadHelpers.ReadExactBytes(this.delta, length);
    MemoryStream defaultTableStream = new MemoryStream(EntryTable.Default.ToBytes(), false);
    MemoryStream tableDeltaStream = new MemoryStream(tableDelta, false);
    byte[] tableBytes = new byte[1536];
    MemoryStream tableStream = new MemoryStream(tableBytes, true);
    StreamMerger.Apply(defaultTableStream, tableDeltaStream, tableStream);
    // The buffer is fixed at 1536 bytes, so a shorter result is the only case left to reject.
    if (tableStream.Position != 1536L)
      throw new PatchException(ResourceStrings.Get(-2135206909));
    this.codeTable = new EntryTable(tableBytes);
    this.addressCache = new LzDistanceDecoder(nearSize, sameSize);
  }

  /// <summary>
  /// Expects three fixed bytes and a zero version byte. Flag bit 1 is rejected, bit 2 loads a
  /// custom code table, bit 4 adds application data, and any bit above those is rejected.
  /// </summary>
  private void ReadHeader()
  {
    byte[] data = StreamReadHelpers.ReadExactBytes(this.delta, 4);
    if (data[0] != 214 || data[1] != 195 || data[2] != 196)
      throw new PatchException(ResourceStrings.Get(-2135206852));
    if (data[3] != 0)
      throw new PatchException(ResourceStrings.Get(-2135206424));
    byte flags = StreamReadHelpers.ReadSingleByte(this.delta);
    if ((flags & 1) != 0)
      throw new PatchException(ResourceStrings.Get(-2135206485));
    bool hasCodeTable = (flags & 2) != 0;
    bool hasApplicationData = (flags & 4) != 0;
    if ((flags & 248) != 0)
      throw new PatchException(ResourceStrings.Get(-2135206554));
    // The custom table is read before the application data, matching their order in the stream.
    if (hasCodeTable)
      this.ReadCustomCodeTable();
    if (hasApplicationData)
    {
      int length = StreamReadHelpers.Read7BitEncodedInt(this.delta);
      if (length < 0)
        throw new PatchException("Delta application data length is out of range.");
      // Application data is read only to skip it.
      StreamReadHelpers.ReadExactBytes(this.delta, length);
    }
  }
}

/// <summary>
/// Each method packs its arguments into an object array and forwards them with a fixed identifier
/// string through the session connection; GetSetting casts whatever comes back to FileRecord?.
/// </summary>
public static class UserSettingsStore
{
  public static FileRecord? GetSetting(string a)
  {
    object[] objArray = new object[1];
    objArray[0] = (object) a;
    return (FileRecord?) SessionProvider.GetConnection().Invoke(SessionProvider.GetStream(), "]Y2%ol++Bt", objArray);
  }

  public static void SetSetting(string a, FileRecord? value)
  {
    object[] objArray = new object[2];
    objArray[0] = (object) a;
    objArray[1] = (object) value;
    SessionProvider.GetConnection().Execute(SessionProvider.GetStream(), "]Y2%olaaS_", objArray);
  }

  public static void SetSetting(string a, string s)
  {
    object[] objArray = new object[2];
    objArray[0] = (object) a;
    objArray[1] = (object) s;
    SessionProvider.GetConnection().Execute(SessionProvider.GetStream(), "]Y2%om('^s", objArray);
  }
}

public static class ElevationLauncher
{
  /// <summary>
  /// Starts the entry assembly again through the shell with a verb and the current arguments. It
  /// returns whether Process.Start gave back a process, turns any exception into false and leaves
  /// the current process running.
  /// </summary>
  public static bool RestartElevated()
  {
    bool started = false;
    ProcessStartInfo processStartInfo = new ProcessStartInfo();
    processStartInfo.FileName = FileSystemHelper.GetEntryAssemblyPath();
    processStartInfo.UseShellExecute = true;
    processStartInfo.Verb = ResourceStrings.Get(-2135205150);
    // Skip(1) drops the executable path; the remaining arguments are joined with a separator and a
    // fixed suffix is appended.
    processStartInfo.Arguments = string.Join(ResourceStrings.Get(-2135201498), Environment.GetCommandLineArgs().Skip<string>(1)) + ResourceStrings.Get(-2135205122);
    try
    {
      started = Process.Start(processStartInfo) != null;
    }
    catch (Exception)
    {
      started = false;
    }
    return started;
  }
}

/// <summary>
/// Exposes the mod list to bindings; the list is set once in the constructor, and its private
/// setter raises no change notification.
/// </summary>
public sealed class ModListViewModel : DependencyObject, INotifyPropertyChanged
{
  private ObservableCollection<ModListItem> modsList;

  public ModListViewModel(ObservableCollection<ModListItem> modsList)
  {
    this.ModsList = modsList;
  }

  public event PropertyChangedEventHandler PropertyChanged;

  public ObservableCollection<ModListItem> ModsList
  {
    get
    {
      return this.modsList;
    }
    private set
    {
      this.modsList = value;
    }
  }

  protected void OnPropertyChanged(string propertyName)
  {
    // Copied to a local so an unsubscribe between the null check and the call cannot leave a null
    // handler.
    PropertyChangedEventHandler changedEventHandler = this.PropertyChanged;
    if (changedEventHandler == null)
      return;
    changedEventHandler(this, new PropertyChangedEventArgs(propertyName));
  }
}

internal static class StringProvider
{
  internal static string GetLabel()
  {
    return ResourceStrings.Get(-2135199210);
  }
}

/// <summary>
/// HasValue tells a stored default(T) apart from no value; the parameterless constructor leaves
/// Value at default(T).
/// </summary>
public sealed class ApiResponse<T>
{
  public readonly bool HasValue;
  public readonly T Value;

  public ApiResponse(T value)
  {
    this.Value = value;
    this.HasValue = true;
  }

  public ApiResponse()
  {
    this.HasValue = false;
  }
}

/// <summary>
/// Depth counts nested modal dialogs opened here; the main window's overlay is visible while it is
/// above zero.
/// </summary>
public sealed class OverlayManager : IDialogService
{
  private int depth;

  public int GetDepth()
  {
    return this.depth;
  }

  /// <summary>
  /// Unchanged depth does nothing. Without a main window the new depth is still stored, but no
  /// overlay is updated.
  /// </summary>
  public void SetDepth(int depth)
  {
    if (this.depth == depth)
      return;
    this.depth = depth;
    MainWindow2 mainWindow = MainWindow2.GetInstance();
    if (mainWindow == null)
      return;
    mainWindow.ViewModel.OverlayVisibility = depth > 0 ? Visibility.Visible : Visibility.Collapsed;
  }

  public void ShutdownApplication()
  {
    AppServices.GetLogger().Log(ResourceStrings.Get(-2135214031), LogLevel.Error);
    // Shutdown is marshalled to the UI thread because Application.Current belongs to it.
    AppServices.GetDispatcher().InvokeOnUiThread(() => Application.Current.Shutdown());
  }

  /// <summary>
  /// Null button texts fall back to localized defaults; content must be a FrameworkElement or the
  /// cast throws.
  /// </summary>
  public void ShowDialog(string title, object content, Action act, Action cancelAction, string textOk = null, string textCancel = null)
  {
    if (textOk == null)
      textOk = LocalizedStrings.LocalizedText14();
    if (textCancel == null)
      textCancel = LocalizedStrings.LocalizedText09();
    DialogViewModel viewModel = new DialogViewModel(title, (FrameworkElement) content, act, cancelAction)
    {
      TextOk = textOk,
      TextCancel = textCancel
    };
    MessageWindow messageWindow = new MessageWindow(viewModel);
    this.ShowDialog(messageWindow);
  }

  /// <summary>
  /// Content must be a Window. Depth is raised before the blocking ShowDialog and lowered after it
  /// returns, and the main window is set as owner.
  /// </summary>
  public void ShowDialog(object content)
  {
    Window window = (Window) content;
    this.SetDepth(this.GetDepth() + 1);
    window.Owner = MainWindow2.GetInstance();
    window.ShowDialog();
    this.SetDepth(this.GetDepth() - 1);
  }

  public void ShowDialog(string title, string text, Action act, Action cancelAction, string textOk = null, string textCancel = null)
  {
    this.ShowDialog(title, new TextBlock()
    {
      Text = text,
      MaxWidth = 350.0,
      TextWrapping = TextWrapping.Wrap
    }, act, cancelAction, textOk, textCancel);
  }

  /// <summary>
  /// textOk defaults to the literal "Ok", so the localized text is used only when null is passed
  /// explicitly.
  /// </summary>
  public void ShowMessage(string title, object content, Action act = null, string textOk = "Ok")
  {
    if (textOk == null)
      textOk = LocalizedStrings.LocalizedText14();
    DialogViewModel viewModel = new DialogViewModel(title, (FrameworkElement) content, act, null);
    viewModel.TextOk = textOk;
    MessageWindow messageWindow = new MessageWindow(viewModel);
    this.ShowDialog(messageWindow);
  }

  public void ShowMessage(string title, string text, Action act = null, string textOk = null, bool isTextSelectable = false)
  {
    textOk = textOk ?? LocalizedStrings.LocalizedText14();
    FrameworkElement frameworkElement;
    // A selectable message uses a TextBox so its text can be selected; it gets no wrapping, while
    // the TextBlock wraps. Both are capped at 350 wide.
    if (isTextSelectable)
      frameworkElement = new TextBox()
      {
        Text = text
      };
    else
      frameworkElement = new TextBlock()
      {
        Text = text,
        TextWrapping = TextWrapping.Wrap
      };
    frameworkElement.MaxWidth = 350.0;
    DialogViewModel viewModel = new DialogViewModel(title, frameworkElement, act, null);
    viewModel.TextOk = textOk;
    MessageWindow messageWindow = new MessageWindow(viewModel);
    this.ShowDialog(messageWindow);
  }
}

internal static class StreamHelpers
{
  public static void CopyBytes(Stream source, Stream destination, uint length)
  {
    // Copies up to length bytes from the current position, stopping early at end of stream, so source must
    // be seekable. With length = 10000 the chunks are 4096, 4096 and 1808.
    long end = source.Position + length;
    byte[] buffer = new byte[4096];
    while (source.Position < end)
    {
      int count = (int) Math.Min(4096L, end - source.Position);
      int read = source.Read(buffer, 0, count);
      if (read <= 0)
        break;
      destination.Write(buffer, 0, read);
    }
  }

  /// <summary>
  /// Reads from the reader's current position until Read returns 0 and returns the collected bytes;
  /// the buffer is disposed either way.
  /// </summary>
  public static byte[] ReadAllBytes(this BinaryReader reader)
  {
    MemoryStream memoryStream = new MemoryStream();
    try
    {
      byte[] buffer = new byte[4096];
      int count;
      while ((count = reader.Read(buffer, 0, 4096)) != 0)
        memoryStream.Write(buffer, 0, count);
      return memoryStream.ToArray();
    }
    finally
    {
      memoryStream.Dispose();
    }
  }

  /// <summary>
  /// Reads from the stream's current position to its end without seeking first.
  /// </summary>
  public static byte[] ReadAllBytes(this Stream stream)
  {
    MemoryStream memoryStream = new MemoryStream();
    try
    {
      byte[] buffer = new byte[4096];
      int count;
      while ((count = stream.Read(buffer, 0, 4096)) != 0)
        memoryStream.Write(buffer, 0, count);
      return memoryStream.ToArray();
    }
    finally
    {
      memoryStream.Dispose();
    }
  }
}

/// <summary>
/// Writes each entry to the console with a dark gray timestamp followed by the message in a level
/// colour.
/// </summary>
[DebuggerStepThrough]
[DebuggerNonUserCode]
internal sealed class ConsoleLogger : LoggerBase
{
  public ConsoleLogger(LogLevel level = LogLevel.Info)
  {
    this.level = level;
  }

  public override void Dispose()
  {
  }

  protected override void WriteEntry(string message, DateTime? timestamp = null, LogLevel logLevel = LogLevel.Info)
  {
    string time = (timestamp ?? DateTime.Now).ToString(ResourceStrings.Get(-2135201511));
    // The previous colour is saved and restored after the line so other console output keeps its
    // colour.
    ConsoleColor foregroundColor = Console.ForegroundColor;
    Console.ForegroundColor = ConsoleColor.DarkGray;
    Console.Write(time + ResourceStrings.Get(-2135201498));
    switch (logLevel)
    {
      case LogLevel.Info:
        Console.ForegroundColor = ConsoleColor.Gray;
        break;
      case LogLevel.Important:
        Console.ForegroundColor = ConsoleColor.Yellow;
        break;
      // Error and Red share red; any level not listed prints white.
      case LogLevel.Error:
      case LogLevel.Red:
        Console.ForegroundColor = ConsoleColor.Red;
        break;
      default:
        Console.ForegroundColor = ConsoleColor.White;
        break;
    }
    Console.WriteLine(message);
    Console.ForegroundColor = foregroundColor;
  }
}

internal static class ResourceKeys
{
  /// <summary>
  /// Combined once when the type initializes, under the local application data folder.
  /// </summary>
  public static readonly string DataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), ResourceStrings.Get(-2135197786));
}

internal static class Serializer
{
  /// <summary>
  /// The string is turned into UTF-8 bytes and read back by an XmlSerializer built for T and
  /// extraTypes.
  /// </summary>
  public static T Deserialize<T>(string xml, Type[] extraTypes)
  {
    XmlSerializer xmlSerializer = new XmlSerializer(typeof (T), extraTypes);
    using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(xml)))
      return (T) xmlSerializer.Deserialize(stream);
  }

  public static string Serialize<T>(object value, Type[] extraTypes)
  {
    // The serializer is built for T, not for value's runtime type. Extra types must be listed in
    // extraTypes.
    XmlSerializer xmlSerializer = new XmlSerializer(typeof (T), extraTypes);
    using (MemoryStream stream = new MemoryStream())
    {
      xmlSerializer.Serialize(stream, value);
      return Encoding.UTF8.GetString(stream.ToArray());
    }
  }
}

public static class ModPackageReader
{
  /// <summary>
  /// Finds the manifest entry by a case-insensitive name, extracts it into memory, decodes it as
  /// UTF-8 and parses it. A zip without that entry throws.
  /// </summary>
  public static ModInfo ReadPackage(string path)
  {
    ZipEntry manifestEntry;
    using (ZipFile zipFile = ZipFile.Read(path))
    {
      manifestEntry = zipFile.Entries.FirstOrDefault<ZipEntry>(entry => entry.FileName.Equals(ResourceStrings.Get(-2135209948), StringComparison.OrdinalIgnoreCase));
      if (manifestEntry == null)
        throw new Exception(ResourceStrings.Get(-2135209525));
      using (MemoryStream memoryStream = new MemoryStream())
      {
        manifestEntry.Extract(memoryStream);
        return ModPackageReader.ParseManifest(FileFormat.DecodeUtf8(memoryStream.ToArray()), path);
      }
    }
  }

  /// <summary>
  /// Every listed element must exist, or a null reference is thrown. The kind must parse as a byte
  /// (0 to 255). Any failure, including reading the file size, is rethrown with the path appended
  /// and the original as inner exception.
  /// </summary>
  public static ModInfo ParseManifest(string manifestXml, string path)
  {
    try
    {
      long fileSize = FileSystemHelper.GetFileSize(path);
      // Packages whose extension matches this resource string, ignoring case, are enabled by
      // default.
      bool enabledByDefault = Path.GetExtension(path).Equals(ResourceStrings.Get(-2135209493), StringComparison.InvariantCultureIgnoreCase);
      XElement root = XDocument.Parse(manifestXml).Root;
      string id = root.Element(ResourceStrings.Get(-2135209504)).Value;
      string gameTag = root.Element(ResourceStrings.Get(-2135209473)).Value;
      string title = root.Element(ResourceStrings.Get(-2135209484)).Value;
      string version = root.Element(ResourceStrings.Get(-2135209600)).Value;
      ModKind kind = (ModKind) byte.Parse(root.Element(ResourceStrings.Get(-2135209582)).Value);
      string dateUpdated = root.Element(ResourceStrings.Get(-2135209556)).Value;
      string author = root.Element(ResourceStrings.Get(-2135209538)).Value;
      string description = root.Element(ResourceStrings.Get(-2135209655)).Value;
      return new ModInfo(id, gameTag, title, version, kind, dateUpdated, author, description, fileSize, enabledByDefault, path);
    }
    catch (Exception ex)
    {
      throw new Exception(ResourceStrings.Get(-2135209633) + path, ex);
    }
  }
}
