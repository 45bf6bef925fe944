// Stand-in for fo-dicom (not served): a small DICOM Part 10 reader and writer under the FellowOakDicom
// names 001 calls (DicomFile.OpenAsync, Dataset.Contains/Remove(DicomTag), Save). It keeps each
// top-level element as its encoded bytes, so whatever is not removed is written back unchanged.
// Explicit and implicit VR little endian files are read, encapsulated pixel data included.
using System.Buffers.Binary;
using System.Text;

namespace FellowOakDicom;

public class DicomFile
{
    private const string ImplicitVRLittleEndian = "1.2.840.10008.1.2";
    private static readonly HashSet<string> _longVRs = new() { "OB", "OD", "OF", "OL", "OV", "OW", "SQ", "SV", "UC", "UN", "UR", "UT", "UV" };

    private readonly byte[] _fileMetaInfo;

    public DicomDataset Dataset { get; }

    private DicomFile(byte[] fileMetaInfo, DicomDataset dataset)
    {
        _fileMetaInfo = fileMetaInfo;
        Dataset = dataset;
    }

    public static async Task<DicomFile> OpenAsync(string fileName)
    {
        byte[] bytes = await File.ReadAllBytesAsync(fileName);
        if (bytes.Length < 132 || Encoding.ASCII.GetString(bytes, 128, 4) != "DICM")
        {
            throw new InvalidDataException($"Not a DICOM Part 10 file: {fileName}");
        }

        // The file meta information (group 0002) is always explicit VR little endian.
        int position = 132;
        string transferSyntax = ImplicitVRLittleEndian;
        while (position + 8 <= bytes.Length && BinaryPrimitives.ReadUInt16LittleEndian(bytes.AsSpan(position)) == 0x0002)
        {
            var (tag, valueStart, end) = ReadElement(bytes, position, explicitVR: true);
            if (tag == DicomTag.TransferSyntaxUID)
            {
                transferSyntax = Encoding.ASCII.GetString(bytes, valueStart, end - valueStart).TrimEnd('\0', ' ');
            }
            position = end;
        }
        byte[] meta = bytes[132..position];

        if (transferSyntax.StartsWith("1.2.840.10008.1.2.2") || transferSyntax == "1.2.840.10008.1.2.1.99")
        {
            throw new NotSupportedException($"Transfer syntax {transferSyntax} is not read by this stand-in.");
        }
        bool explicitVR = transferSyntax != ImplicitVRLittleEndian;

        var dataset = new DicomDataset();
        while (position < bytes.Length)
        {
            var (tag, _, end) = ReadElement(bytes, position, explicitVR);
            dataset.Elements.Add((tag, bytes[position..end]));
            position = end;
        }
        return new DicomFile(meta, dataset);
    }

    public void Save(string fileName)
    {
        using var file = File.Create(fileName);
        file.Write(new byte[128]);
        file.Write("DICM"u8);
        file.Write(_fileMetaInfo);
        foreach (var element in Dataset.Elements)
        {
            file.Write(element.Encoded);
        }
    }

    /// <summary>
    /// Reads the element header at position; returns its tag, where its value starts and where the
    /// element ends (past a sequence or item of undefined length).
    /// </summary>
    private static (DicomTag Tag, int ValueStart, int End) ReadElement(byte[] bytes, int position, bool explicitVR)
    {
        var span = bytes.AsSpan();
        var tag = new DicomTag(BinaryPrimitives.ReadUInt16LittleEndian(span[position..]), BinaryPrimitives.ReadUInt16LittleEndian(span[(position + 2)..]));
        uint length;
        int header;
        if (tag.Group != 0xFFFE && explicitVR)
        {
            string vr = Encoding.ASCII.GetString(bytes, position + 4, 2);
            bool longVR = _longVRs.Contains(vr);
            length = longVR ? BinaryPrimitives.ReadUInt32LittleEndian(span[(position + 8)..]) : BinaryPrimitives.ReadUInt16LittleEndian(span[(position + 6)..]);
            header = longVR ? 12 : 8;
        }
        else
        {
            length = BinaryPrimitives.ReadUInt32LittleEndian(span[(position + 4)..]);
            header = 8;
        }

        int valueStart = position + header;
        if (length != uint.MaxValue)
        {
            int end = valueStart + (int)length;
            if (end > bytes.Length)
            {
                throw new InvalidDataException($"Element {tag} runs past the end of the file.");
            }
            return (tag, valueStart, end);
        }
        return (tag, valueStart, SkipUndefinedLength(bytes, valueStart, explicitVR, tag.Group == 0xFFFE));
    }

    /// <summary>
    /// Skips the content of a sequence (items up to the sequence delimiter) or of an item (elements
    /// up to the item delimiter) whose length is undefined.
    /// </summary>
    private static int SkipUndefinedLength(byte[] bytes, int position, bool explicitVR, bool isItem)
    {
        var delimiter = isItem ? new DicomTag(0xFFFE, 0xE00D) : new DicomTag(0xFFFE, 0xE0DD);
        while (position + 8 <= bytes.Length)
        {
            var (tag, _, end) = ReadElement(bytes, position, explicitVR);
            if (tag == delimiter)
            {
                return position + 8;
            }
            position = end;
        }
        throw new InvalidDataException("Sequence or item without delimiter.");
    }
}

public class DicomDataset
{
    internal List<(DicomTag Tag, byte[] Encoded)> Elements { get; } = new();

    public bool Contains(DicomTag tag) => Elements.Any(e => e.Tag == tag);

    public DicomDataset Remove(params DicomTag[] tags)
    {
        Elements.RemoveAll(e => tags.Contains(e.Tag));
        return this;
    }
}
