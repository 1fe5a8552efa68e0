/*
 * Turns protobuf messages into base64 text wrapped in Any, and back again. Encode accepts any
 * message, but TryParse accepts only a DrawingSearch payload. Exceptions are handed to
 * ExceptionHandler and become null or false.
 */
using global::Google.Protobuf;
using global::Google.Protobuf.WellKnownTypes;
using global::LordaLin.Imms.Diagnostics;
using global::System;
using global::System.Buffers.Text;

namespace LordaLin.Imms.Utilities;

public static class ProtobufUtils
{
    public static string? Encode(IMessage message)
    {
        ArgumentNullException.ThrowIfNull(message);
        try
        {
            return Any.Pack(message).ToByteString().ToBase64();
        }
        catch (Exception e)
        {
            ExceptionHandler.OnIgnoredException(e);
            return null;
        }
    }

    public static bool TryParse(string? encoded, out IMessage? message)
    {
        message = null;
        // Blank or non-base64 input is rejected before any parsing is attempted.
        if (string.IsNullOrWhiteSpace(encoded) || !Base64.IsValid(encoded))
        {
            return false;
        }

        try
        {
            var any = Any.Parser.ParseFrom(ByteString.FromBase64(encoded));
            // A packed message of any other type yields false, even though Encode produced it.
            if (!any.Is(DrawingSearch.Descriptor))
            {
                return false;
            }

            message = any.Unpack<DrawingSearch>();
            return true;
        }
        catch (Exception e)
        {
            ExceptionHandler.OnIgnoredException(e);
            return false;
        }
    }
}
