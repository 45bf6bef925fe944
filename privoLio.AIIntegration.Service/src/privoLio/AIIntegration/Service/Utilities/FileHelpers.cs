/*
 * Checks an uploaded file stream, in order, for emptiness, a size cap, an allowed extension and,
 * for listed extensions, leading signature bytes. Each failure becomes a model-state error under
 * the "File" key instead of an exception. ValidateStreamedFile stops at the first failing check,
 * and IsValidFileExtensionAndSignature compares the stream's header against the table.
 */
using Microsoft.AspNetCore.Mvc.ModelBinding;

namespace privoLio.AIIntegration.Service.Utilities;

public static class FileHelpers
{
    /// <summary>
    /// Keys are lower-case extensions with the dot. Each list holds alternatives, and a match with
    /// any one of them is enough. Offset counts bytes from the start of the stream.
    /// </summary>
    private static readonly Dictionary<string, List<FileSignature>> _fileSignatures = new Dictionary<string, List<FileSignature>>
    {
        {
            ".dcm",
            new List<FileSignature>()
            {
                new FileSignature(new byte[] { 0x44, 0x49, 0x43, 0x4D }, 128)
            }
        },
        {
            ".zip",
            new List<FileSignature>
            {
                // https://en.wikipedia.org/wiki/List_of_file_signatures, https://stackoverflow.com/a/17046772/2585051
                new FileSignature(new byte[] { 0x50, 0x4B, 0x03, 0x04 }, 0), // zip (version 1.0 = 80 75 03 04); 
                new FileSignature(new byte[] { 0x50, 0x4B, 0x4C, 0x49, 0x54, 0x45 }, 0), // store
                new FileSignature(new byte[] { 0x50, 0x4B, 0x53, 0x70, 0x58 }, 0), // store
                new FileSignature(new byte[] { 0x50, 0x4B, 0x05, 0x06 }, 0), //Empty, https://en.wikipedia.org/wiki/ZIP_(file_format)#Limits
                new FileSignature(new byte[] { 0x50, 0x4B, 0x07, 0x08 }, 0), //Empty
                new FileSignature(new byte[] { 0x57, 0x69, 0x6E, 0x5A, 0x69, 0x70 }, 0), // WinZip
            }
        },
    };

    /// <summary>
    /// Reads Length, so the stream must support seeking. Any exception becomes a model error
    /// carrying its HResult.
    /// </summary>
    public static void ValidateStreamedFile(
        Stream stream,
        string fileName,
        ModelStateDictionary modelState,
        string permittedExtension,
        long sizeLimit)
    {
        try
        {
            if (stream.Length == 0)
            {
                modelState.AddModelError("File", "The file is empty.");
            }
            else if (stream.Length > sizeLimit)
            {
                // For example, a sizeLimit of 10_485_760 gives 10, shown as "10.0 MB".
                var megabyteSizeLimit = sizeLimit / 1048576;
                modelState.AddModelError("File", $"The file exceeds {megabyteSizeLimit:N1} MB.");
            }
            else if (!IsValidFileExtensionAndSignature(fileName, stream, permittedExtension))
            {
                modelState.AddModelError("File", "The file type isn't permitted or the file's signature " +
                    "doesn't match the file's extension.");
            }
        }
        catch (Exception ex)
        {
            modelState.AddModelError("File",
                $"Processing file stream failed. Error HResult: {ex.HResult}");
        }
    }

    private static bool IsValidFileExtensionAndSignature(string fileName, Stream data, string permittedExtension)
    {
        if (string.IsNullOrEmpty(fileName) || data == null || data.Length == 0)
        {
            return false;
        }

        // An extension such as ".ZIP" becomes ".zip" so it matches the table keys.
        var ext = Path.GetExtension(fileName).ToLowerInvariant();

        if (string.IsNullOrEmpty(ext) || !string.Equals(permittedExtension, ext, StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        // Rewinds so the header read starts at byte 0, whatever the caller has already read.
        data.Position = 0;

        using (var reader = new BinaryReader(data))
        {
            if (_fileSignatures.TryGetValue(ext, out var signatures))
            {
                // Reads enough bytes to cover the furthest signature: 6 for ".zip" and 132 for
                // ".dcm". A shorter file yields fewer bytes, so the comparison fails.
                var headerBytes = reader.ReadBytes(signatures.Max(m => m.Offset + m.Length));

                return signatures.Any(signature =>
                    headerBytes.Skip(signature.Offset).Take(signature.Length).SequenceEqual(signature.Value));
            }
        }

        // An extension with no table entry passes once it matches the permitted one.
        return true;
    }

    /// <summary>
    /// One expected byte sequence at a fixed offset from the start of the file.
    /// </summary>
    private class FileSignature
    {
        public readonly byte[] Value;
        public readonly int Offset;
        public int Length => Value.Length;

        public FileSignature(byte[] value, int offset = 0)
        {
            Value = value;
            Offset = offset;
        }
    }
}
