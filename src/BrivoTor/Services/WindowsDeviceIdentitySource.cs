/*
 * Reads the current user's Windows SID and a hardware id for the device, preferring the SMBIOS
 * system UUID from the raw firmware table and falling back to the registry MachineGuid. The
 * firmware read is a size query followed by a fill call. The filled buffer is then walked
 * structure by structure until a type 1 record holds a UUID that is not a placeholder. Read throws
 * when either signal is missing.
 */
using System.Buffers.Binary;
using System.Runtime.InteropServices;
using System.Security.Principal;
using Microsoft.Win32;

namespace BrivoTor.Services;

public sealed partial class WindowsDeviceIdentitySource : IDeviceIdentitySource
{
    /// <summary>
    /// Packs the four characters with 'R' in the high byte, as the firmware table API expects for
    /// provider signatures.
    /// </summary>
    private const uint RawSmbiosProvider = 'R' << 24 | 'S' << 16 | 'M' << 8 | 'B';
    /// <summary>
    /// Bytes 4 to 7 of this header hold the length of the structure table that follows.
    /// </summary>
    private const int RawSmbiosHeaderLength = 8;

    public DeviceIdentitySignals Read()
    {
        var sid = WindowsIdentity.GetCurrent().User?.Value ?? throw new InvalidOperationException("current Windows SID is unavailable");
        // Falls back to the registry machine GUID when no usable firmware UUID is found; with
        // neither there is no hardware id, and telemetry stays off rather than use a made-up one.
        var hardwareId = ReadSystemUuid() ?? ReadMachineGuid() ?? throw new InvalidOperationException("device hardware id is unavailable");
        return new DeviceIdentitySignals(sid, hardwareId);
    }

    private static unsafe string? ReadSystemUuid()
    {
        // With a null buffer and zero size, the call only reports the size needed.
        var length = GetSystemFirmwareTable(RawSmbiosProvider, 0, null, 0);
        if (length <= RawSmbiosHeaderLength || length > 16 * 1024 * 1024)
        {
            return null;
        }
        var buffer = new byte[length];
        fixed (byte* b = buffer)
        {
            var read = GetSystemFirmwareTable(RawSmbiosProvider, 0, b, length);
            // A count that differs from the first call means the table could not be read whole.
            if (read != length)
            {
                return null;
            }
        }
        return ParseSystemUuid(buffer);
    }

    internal static string? ParseSystemUuid(ReadOnlySpan<byte> buffer)
    {
        if (buffer.Length < RawSmbiosHeaderLength)
        {
            return null;
        }
        var tableLength = BinaryPrimitives.ReadUInt32LittleEndian(buffer.Slice(4, 4));
        if (tableLength > buffer.Length - RawSmbiosHeaderLength)
        {
            return null;
        }
        var table = buffer.Slice(RawSmbiosHeaderLength, checked((int)tableLength));
        var offset = 0;
        while (offset + 4 <= table.Length)
        {
            var type = table[offset];
            var formattedLength = table[offset + 1];
            // Every structure starts with at least type, length and a two-byte handle.
            if (formattedLength < 4 || offset + formattedLength > table.Length)
            {
                return null;
            }
            // Type 1 keeps its 16-byte UUID at offset 8, so the formatted area must reach 8 + 16 =
            // 0x18 bytes.
            if (type == 1 && formattedLength >= 0x18)
            {
                var value = table.Slice(offset + 8, 16);
                if (!IsPlaceholder(value))
                {
                    return new Guid(value).ToString();
                }
            }
            var cursor = offset + formattedLength;
            // Each formatted area is followed by a string set that ends with two zero bytes.
            while (cursor + 1 < table.Length && (table[cursor] != 0 || table[cursor + 1] != 0))
            {
                cursor++;
            }
            if (cursor + 1 >= table.Length)
            {
                return null;
            }
            offset = cursor + 2;
            // Type 127 marks the end of the table.
            if (type == 127)
            {
                break;
            }
        }
        return null;
    }

    private static bool IsPlaceholder(ReadOnlySpan<byte> value)
    {
        var allZero = true;
        var allFF = true;
        foreach (var b in value)
        {
            allZero &= b == 0;
            allFF &= b == 0xff;
        }
        // An all-zero or all-0xFF UUID counts as unset.
        return allZero || allFF;
    }

    private static string? ReadMachineGuid()
    {
        using var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography");
        // Both sources are returned through Guid.ToString, so they share one text format.
        return key?.GetValue("MachineGuid") is string value && Guid.TryParse(value, out var guid) && guid != Guid.Empty
            ? guid.ToString()
            : null;
    }

    [LibraryImport("kernel32.dll", SetLastError = true)]
    private static unsafe partial uint GetSystemFirmwareTable(
        uint firmwareTableProviderSignature,
        uint firmwareTableId,
        void* firmwareTableBuffer,
        uint bufferSize);
}
