/*
 * Helpers for inspecting exception chains: they unwrap AggregateException and inner exceptions,
 * sort failures into network and SQLite categories, map them to short user messages, and collect
 * string-only crash properties. Nested AggregateExceptions are flattened first so that later
 * checks see single-level inner lists. GetUserFriendlyMessage passes the innermost cause through
 * ExceptionTranslator before matching on type. The network and SQLite checks walk the
 * InnerException chain one level at a time. The diagnostics path shares FindInChain and
 * BuildDbUpdateEntityTypes, and it catches every exception so that it can run while a crash is
 * being reported.
 */
using Microsoft.Data.Sqlite;
using System.Globalization;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using Microsoft.EntityFrameworkCore;
using LordaLin.Imms.Client;
using LordaLin.Imms.Diagnostics;
using SQLitePCL;

namespace LordaLin.Imms.Utilities;

public static class ExceptionExtensions
{
    /// <summary>
    /// Upper limit, in characters, on the comma-joined entity type list built by
    /// BuildDbUpdateEntityTypes.
    /// </summary>
    private const int MaxDbUpdateEntityTypesLength = 200;

    public static Exception? GetRootException(this Exception e)
    {
        if (e is null) return null;
        
        // Calls GetBaseException again until it returns the same instance, so the result is a
        // fixed point and no further unwrapping is possible.
        var root = e.GetBaseException();
        while (root != e)
        {
            e = root;
            root = e.GetBaseException();
        }
        return root;
    }

    public static Exception? GetExceptionCause(this Exception e)
    {
        if (e is null) return null;
        // Flattening first means nested AggregateExceptions do not stop GetBaseException early.
        return FlattenException(e).GetBaseException();
    }

    public static Exception FlattenException(this Exception e)
    {
        return e is AggregateException aggregateException ? aggregateException.Flatten() : e;
    }

    public static IEnumerable<Exception> UnwrapException(this Exception e)
    {
        // Yields each inner exception of the flattened aggregate instead of the wrapper; any other
        // exception is yielded alone.
        if (e is AggregateException aggregateException)
        {
            foreach (var exception in aggregateException.Flatten().InnerExceptions)
                yield return exception;
            yield break;
        }

        yield return e;
    }

    public static string GetUserFriendlyMessage(this Exception e)
    {
        // A null input leaves mappedException null, which falls through to the default
        // unknown-error message.
        var mappedException = e != null ? ExceptionTranslator.TranslateException(e.GetExceptionCause()!) : null;

        switch (mappedException)
        {
            // This case must come before the bare HttpStatusCodeException case: 503 gives the
            // formatted message with 503, and a missing code drops to the generic network text.
            case HttpStatusCodeException statusCodeEx when statusCodeEx.StatusCode.HasValue:
                return string.Format(AppResources.ANetworkErrorValueHasOccurred, (int)statusCodeEx.StatusCode.Value);

            case HttpStatusCodeException:
            case System.Net.Http.HttpRequestException:
            case WebException:
            case SocketException:
                return AppResources.ANetworkErrorHasOccured;

            case IOException ioEx:
                // The IOException message goes to the user unchanged.
                return ioEx.Message;

            default:
                return AppResources.AnUnknownErrorHasOccurred;
        }
    }

    public static bool IsNetworkConnectivityException(this Exception e)
    {
        if (e is null) return false;
        
        var current = e;
        
        while (current != null)
        {
            // A SocketException or WebException settles the answer at its own level, even when the
            // answer is false, so inner exceptions below it are not examined.
            switch (current)
            {
                case SocketException socketEx:
                    return IsNetworkConnectivitySocketException(socketEx);
                
                case WebException webEx:
                    return IsNetworkConnectivityWebException(webEx);
                
                case IOException ioEx:
                    if (IsNetworkRelatedIoException(ioEx))
                        return true;
                    // An IOException whose text does not match still falls through to the general
                    // message check and then to its inner exception.
                    break;
            }
            
            if (HasNetworkConnectivityMessage(current))
                return true;
                
            // Only InnerException is followed, so for an AggregateException only its first inner
            // exception is searched.
            current = current.InnerException;
        }
        
        return false;
    }

    public static bool IsFtsVirtualTableConstructorFailure(this Exception e)
    {
        Exception? current = e;
        while (current != null)
        {
            switch (current)
            {
                // A SqliteException whose message lacks this text goes to default and the walk
                // continues inward.
                case SqliteException sqliteEx when sqliteEx.Message.Contains("vtable constructor failed", StringComparison.OrdinalIgnoreCase):
                    return true;
                case AggregateException aggregateEx:
                    // Each inner exception is checked recursively, and the result is returned
                    // directly without continuing down the aggregate's own InnerException.
                    return aggregateEx.InnerExceptions.Any(IsFtsVirtualTableConstructorFailure);
                default:
                    current = current.InnerException;
                    break;
            }
        }
        return false;
    }

    /// <summary>
    /// Collects string-safe diagnostic attributes that help distinguish 
    /// commonly unhandled crash classes without affecting app behavior.
    /// </summary>
    public static IDictionary<string, string>? GetCrashDiagnosticProperties(this Exception e)
    {
        try
        {
            if (e is null) return null;

            var sqliteException = FindInChain<SqliteException>(e);
            var dbUpdateException = FindInChain<DbUpdateException>(e);
            // Returns null unless a SQLite or EF Core update failure appears somewhere in the
            // chain.
            if (sqliteException is null && dbUpdateException is null) return null;

            var diagnostics = new Dictionary<string, string>
            {
                ["ExceptionCause"] = e.GetExceptionCause()!.GetType().FullName!
            };

            if (sqliteException is not null)
            {
                // Invariant culture keeps the numeric codes formatted the same way on every device
                // locale.
                diagnostics["SqliteErrorCode"] = sqliteException.SqliteErrorCode.ToString(CultureInfo.InvariantCulture);
                diagnostics["SqliteExtendedErrorCode"] = sqliteException.SqliteExtendedErrorCode.ToString(CultureInfo.InvariantCulture);
            }

            try
            {
                // Searches again, this time for a DbUpdateException that has entries, which can be
                // a different instance from the one found above. The inner try means a failure
                // while reading entries still leaves the other properties in the result.
                var entityTypes = BuildDbUpdateEntityTypes(FindInChain<DbUpdateException>(e, static it => it.Entries.Count > 0));
                if (entityTypes != null)
                    diagnostics["DbUpdateEntityTypes"] = entityTypes;
            }
            catch (Exception)
            {
            }

            return diagnostics;
        }
        catch (Exception)
        {
            // Diagnostics collection must never throw—it runs in crash-reporting context.
            return null;
        }
    }

    private static TException? FindInChain<TException>(Exception? exception, Func<TException, bool>? predicate = null)
        where TException : Exception
    {
        while (exception != null)
        {
            // The aggregate itself is tested as TException before its inner exceptions are
            // searched.
            if (exception is TException typedException && (predicate == null || predicate(typedException)))
                return typedException;
            if (exception is AggregateException aggregate)
                return aggregate.InnerExceptions.Select(it => FindInChain<TException>(it, predicate)).FirstOrDefault(it => it != null);

            exception = exception.InnerException;
        }

        return default;
    }

    /// <summary>
    /// Build up to 200 characters of unique entity type names separated 
    /// by commas
    /// </summary>
    private static string? BuildDbUpdateEntityTypes(DbUpdateException? dbUpdateException)
    {
        if (dbUpdateException is null) return null;
        
        var entityTypes = new StringBuilder();
        foreach (var entityName in dbUpdateException.Entries
                     .Select(entry => entry.Entity.GetType().Name)
                     .Where(name => !string.IsNullOrEmpty(name))
                     .Distinct())
        {
            // Check if we have room for this entity (and possibly a comma separator)
            if (entityTypes.Length + (entityTypes.Length > 0 ? 1 : 0) + entityName.Length > MaxDbUpdateEntityTypesLength)
                break;
            
            if (entityTypes.Length > 0)
                entityTypes.Append(',');
            
            entityTypes.Append(entityName);
        }

        // Null when nothing fits or there are no named entries, for example when the first name
        // alone is longer than 200 characters.
        return entityTypes.Length is > 0 ? entityTypes.ToString() : null;
    }
    
    private static bool IsNetworkConnectivitySocketException(SocketException socketEx)
    {
        return socketEx.SocketErrorCode switch
        {
            SocketError.ConnectionRefused => true,
            SocketError.HostUnreachable => true,
            SocketError.NetworkUnreachable => true,
            SocketError.HostDown => true,
            SocketError.TimedOut => true,
            SocketError.ConnectionReset => true,
            SocketError.ConnectionAborted => true,
            _ => false
        };
    }
    
    private static bool IsNetworkConnectivityWebException(WebException webEx)
    {
        return webEx.Status switch
        {
            WebExceptionStatus.ConnectFailure => true,
            WebExceptionStatus.ConnectionClosed => true,
            WebExceptionStatus.Timeout => true,
            WebExceptionStatus.NameResolutionFailure => true,
            WebExceptionStatus.ProxyNameResolutionFailure => true,
            WebExceptionStatus.SendFailure => true,
            WebExceptionStatus.ReceiveFailure => true,
            _ => false
        };
    }
    
    private static bool IsNetworkRelatedIoException(IOException ioEx)
    {
        // Lowercasing makes the keyword tests case-insensitive. "Connection reset by peer" matches
        // the "connection"+"reset" pair.
        var message = ioEx.Message.ToLowerInvariant();
        
        if (string.IsNullOrEmpty(message))
            return false;
            
        // Check for common network-related IO error patterns
        return (message.Contains("connection") && (message.Contains("refused") || 
                                                   message.Contains("reset") || 
                                                   message.Contains("timeout") || 
                                                   message.Contains("unreachable") ||
                                                   message.Contains("failed") ||
                                                   message.Contains("aborted") ||
                                                   message.Contains("lost")))
               || (message.Contains("network") && (message.Contains("unreachable") ||
                                                   message.Contains("error") ||
                                                   message.Contains("failed")))
               || (message.Contains("host") && (message.Contains("unreachable") ||
                                                message.Contains("unknown") ||
                                                message.Contains("down")));
    }
    
    private static bool HasNetworkConnectivityMessage(Exception ex)
    {
        // Runs at every level of the chain. For example, "SSL Handshake failed" matches through
        // the "ssl"+"handshake" pair.
        var message = ex.Message.ToLowerInvariant();
        
        if (string.IsNullOrEmpty(message))
            return false;
            
        // Check for network connectivity related message patterns
        return message.Contains("no internet") ||
               message.Contains("network unavailable") ||
               message.Contains("connection lost") ||
               message.Contains("unable to connect") ||
               message.Contains("unable to resolve host") ||
               message.Contains("hostname could not be found") ||
               message.Contains("network error") ||
               (message.Contains("ssl") && message.Contains("handshake")) ||
               (message.Contains("certificate") && message.Contains("invalid"));
    }
}
