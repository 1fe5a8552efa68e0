/*
 * Models a version as four non-negative numbers (major, minor, patch and revision) plus an
 * optional qualifier and build metadata. An instance is built from System.Version, from separate
 * parts, or by parsing text such as 1.2-3-beta+b7. Every public constructor and the parser apply
 * the same identifier checks, so an instance only ever holds well-formed qualifier and metadata
 * strings. Raw, Canonical and IsSnapshot are computed on first read and cached, and Equals and
 * GetHashCode are built on Canonical. Ordering compares the four numbers, then ranks an empty
 * qualifier above any non-empty one, then compares qualifiers token by token through the private
 * Token struct.
 */
using System.Text;
using System.Text.RegularExpressions;
using System.Text.Json.Serialization;

// ReSharper disable StringLiteralTypo

#pragma warning disable MA0011
namespace LordaLin.Imms.Utilities;

[Serializable]
public sealed class SemanticVersion :
   IComparable,
   IComparable<SemanticVersion>,
   IEquatable<SemanticVersion> {
   /// <summary>
   /// These cache fields are filled on the first read of Raw, Canonical and IsSnapshot. They are
   /// marked NonSerialized, so a deserialized copy starts with them null and recomputes them.
   /// </summary>
   [NonSerialized]
   private string? raw;
   [NonSerialized]
   private string? canonical;
   /// <summary>
   /// Typed as object rather than bool because LazyInitializer.EnsureInitialized needs a reference
   /// type, so the bool is boxed once and unboxed on each read.
   /// </summary>
   [NonSerialized]
   private object? snapshot;

   public SemanticVersion(Version version)
      : this(version, string.Empty, string.Empty) {
   }

   public SemanticVersion(Version version, string qualifier)
      : this(version, qualifier, string.Empty) {
   }

   public SemanticVersion(Version version, string qualifier, string metadata) {
      if (version == null) {
         throw new ArgumentNullException(nameof(version));
      }

      // A non-empty metadata argument wins over Build; a null metadata is replaced here when Build
      // is set, otherwise EnsureValid rejects it.
      if(version.Build != -1 && string.IsNullOrEmpty(metadata)) {
         // version with build
         metadata = version.Build.ToString();
      }
      // Version reports an unset part as -1, which maps to 0 so the non-negative check passes;
      // Revision is always 0 on this path.
      int patch = version.Revision != -1 ? version.Revision : 0;

      EnsureValid(version.Major, version.Minor, patch, 0, qualifier, metadata);

      Major = version.Major;
      Minor = version.Minor;
      Patch = patch;
      Revision = 0;
      Qualifier = qualifier;
      Metadata = metadata;
   }

   public SemanticVersion(int major, int minor)
      : this(major, minor, 0, 0, string.Empty, string.Empty) {
   }

   public SemanticVersion(int major, int minor, int patch)
      : this(major, minor, patch, 0, string.Empty, string.Empty) {
   }

   public SemanticVersion(int major, int minor, int patch, int revision)
      : this(major, minor, patch, revision, string.Empty, string.Empty) {
   }

   public SemanticVersion(int major, int minor, int patch, int revision, string qualifier)
      : this(major, minor, patch, revision, qualifier, string.Empty) {
   }

   /// <summary>
   /// System.Text.Json binds JSON properties to these parameters by name, so deserialized values go
   /// through EnsureValid like any other construction.
   /// </summary>
   [JsonConstructor]
   public SemanticVersion(int major, int minor, int patch, int revision, string qualifier, string metadata)
      : this(major, minor, patch, revision, qualifier, metadata, true) {
   }

   /// <summary>
   /// The validate flag lets ParseImpl, which has already checked every part, skip a second
   /// EnsureValid; every public path passes true.
   /// </summary>
   private SemanticVersion(int major, int minor, int patch, int revision, string qualifier, string metadata, bool validate) {
      if (validate) {
         EnsureValid(major, minor, patch, revision, qualifier, metadata);
      }
      Major = major;
      Minor = minor;
      Patch = patch;
      Revision = revision;
      Qualifier = qualifier;
      Metadata = metadata;
   }

   public int Major {
      get;
   }

   public int Minor {
      get;
   }

   public int Patch {
      get;
   }

   public int Revision {
      get;
   }

   public string Qualifier {
      get;
   }

   public string Metadata {
      get;
   }

   /// <summary>
   /// Patch and Revision are written only when greater than zero, Revision and Qualifier each after
   /// a hyphen and Metadata after a plus. For example (1, 2, 0, 3, "beta", "b7") gives
   /// 1.2-3-beta+b7, which ParseImpl reads back into the same parts.
   /// </summary>
   public string Raw => LazyInitializer.EnsureInitialized(ref this.raw, () => {
      StringBuilder sb = new();

      _ = sb.Append(this.Major).Append('.').Append(this.Minor);
      if (this.Patch > 0) {
         _ = sb.Append('.').Append(this.Patch);
      }
      if (this.Revision > 0) {
         _ = sb.Append('-').Append(this.Revision);
      }
      if (!string.IsNullOrEmpty(this.Qualifier)) {
         _ = sb.Append('-').Append(this.Qualifier);
      }
      if (!string.IsNullOrEmpty(this.Metadata)) {
         _ = sb.Append('+').Append(this.Metadata);
      }

      return sb.ToString();
   });

   /// <summary>
   /// Upper-cases Raw and turns each hyphen into a dot, so 1.2-3-beta+b7 becomes 1.2.3.BETA+B7.
   /// Different parts can share one Canonical: (1, 2, 0, 3) and (1, 2, 3, 0) both give 1.2.3.
   /// </summary>
   public string Canonical => LazyInitializer.EnsureInitialized(ref this.canonical, () => this.Raw.ToUpperInvariant().Replace('-', '.'));

   /// <summary>
   /// True when the qualifier ends in SNAPSHOT in any letter case, optionally after a hyphen or
   /// dot, as in beta-snapshot; an empty qualifier never counts.
   /// </summary>
   public bool IsSnapshot => (bool)LazyInitializer.EnsureInitialized(ref this.snapshot, () => !string.IsNullOrEmpty(this.Qualifier) && SnapshotRx.IsMatch(this.Qualifier));

   /// <summary>
   /// Non-generic IComparable path: null sorts below this instance, and any other type throws
   /// ArgumentException.
   /// </summary>
   public int CompareTo(object? obj) {
      if (obj is null) {
         return 1;
      }

      return obj is not SemanticVersion other ? throw new ArgumentException(nameof(obj)) : this.CompareTo(other);
   }

   /// <summary>
   /// A numeric difference returns exactly 1 or -1, but a qualifier difference returns whatever
   /// Token.CompareTo yields, so callers should test only the sign. Metadata never takes part in
   /// ordering.
   /// </summary>
   public int CompareTo(SemanticVersion? other) {
      if (ReferenceEquals(this, other)) {
         return 0;
      }

      if (other == null) {
         return 1;
      }

      if (this.Major != other.Major) {
         return this.Major >= other.Major ? 1 : -1;
      }

      if (this.Minor != other.Minor) {
         return this.Minor >= other.Minor ? 1 : -1;
      }

      if (this.Patch != other.Patch) {
         return this.Patch >= other.Patch ? 1 : -1;
      }

      if (this.Revision != other.Revision) {
         return this.Revision >= other.Revision ? 1 : -1;
      }

      // A version with no qualifier outranks the same numbers with one, so 1.2 sorts above
      // 1.2-rc1.
      if (string.IsNullOrEmpty(this.Qualifier) && !string.IsNullOrEmpty(other.Qualifier)) {
         return 1;
      }
      if (string.IsNullOrEmpty(other.Qualifier) && !string.IsNullOrEmpty(this.Qualifier)) {
         return -1;
      }

      // Qualifiers that differ only in letter case return 0 here without tokenizing.
      if (string.Equals(this.Qualifier, other.Qualifier, StringComparison.OrdinalIgnoreCase)) {
         return 0;
      }

      using IEnumerator<Token> it1 = Tokenize(this.Qualifier).GetEnumerator();
      using IEnumerator<Token> it2 = Tokenize(other.Qualifier).GetEnumerator();

      // Walks both token lists in step. If one list runs out while every token so far matched, the
      // list with more tokens is greater, so rc sorts below rc.1.
      while (it1.MoveNext()) {
         if (!it2.MoveNext()) {
            return 1;
         }
         int diff = it1.Current.CompareTo(it2.Current);
         if (diff != 0) {
            return diff;
         }
      }
      return it2.MoveNext() ? -1 : 0;
   }

   /// <summary>
   /// Requires matching Canonical text plus matching Patch and Revision, because Canonical alone
   /// cannot tell (1, 2, 0, 3) from (1, 2, 3, 0). Metadata is part of Canonical, so it counts here,
   /// while CompareTo and the == operator ignore it.
   /// </summary>
   public bool Equals(SemanticVersion? other) => !(other is null) && (ReferenceEquals(this, other) || (this.Patch == other.Patch && this.Revision == other.Revision && string.Equals(this.Canonical, other.Canonical)));

   public override bool Equals(object? obj) => obj is not null && (ReferenceEquals(this, obj) || (obj is SemanticVersion other && this.Equals(other)));

   /// <summary>
   /// Hashes Canonical only, which agrees with Equals because equal instances always have equal
   /// Canonical text.
   /// </summary>
   public override int GetHashCode() => this.Canonical.GetHashCode();

   public override string ToString() => this.Raw;

   /// <summary>
   /// Reverses the System.Version constructor mapping: Metadata becomes Build when it parses as an
   /// int (otherwise 0), and Patch becomes Revision. Revision and Qualifier are dropped.
   /// </summary>
   public Version ToVersion() => new(this.Major, this.Minor, int.TryParse(this.Metadata, out int build) ? build : 0, this.Patch);

   /// <summary>
   /// Used by the constructors; ParseImpl repeats the qualifier and metadata checks inline so that
   /// it can return null instead of throwing.
   /// </summary>
   private static void EnsureValid(int major, int minor, int patch, int revision, string? qualifier, string? metadata) {
      if (major < 0) {
         throw new ArgumentOutOfRangeException(nameof(major));
      }
      if (minor < 0) {
         throw new ArgumentOutOfRangeException(nameof(minor));
      }
      if (patch < 0) {
         throw new ArgumentOutOfRangeException(nameof(patch));
      }
      if (revision < 0) {
         throw new ArgumentOutOfRangeException(nameof(revision));
      }
      if (qualifier == null) {
         throw new ArgumentNullException(nameof(qualifier));
      }
      if (metadata == null) {
         throw new ArgumentNullException(nameof(metadata));
      }
      // An identifier is either ASCII letters and digits only, or at least three characters that
      // start and end with one and hold only letters, digits, dots and hyphens between.
      // MalformedRx then rejects runs of two or more separators, so rc.1 passes while rc..1 and
      // rc- fail.
      if (!string.IsNullOrEmpty(qualifier)) {
         if (!IdentifierRx.IsMatch(qualifier) || MalformedRx.IsMatch(qualifier)) {
            throw new FormatException($"qualifier: '{qualifier}'");
         }
      }
      if (!string.IsNullOrEmpty(metadata)) {
         if (!IdentifierRx.IsMatch(metadata) || MalformedRx.IsMatch(metadata)) {
            throw new FormatException($"metadata: '{metadata}'");
         }
      }
   }

   /// <summary>
   /// Null converts to null in both directions; otherwise the conversion goes through ToVersion or
   /// the Version constructor, which round-trip the four Version parts.
   /// </summary>
   public static implicit operator Version?(SemanticVersion? version) => version?.ToVersion();

   public static implicit operator SemanticVersion?(Version? version) => version == null ? null : new(version);

   /// <summary>
   /// Null equals only null. A non-null left side defers to CompareTo, so versions that differ only
   /// in Metadata or qualifier letter case are == here.
   /// </summary>
   public static bool operator ==(SemanticVersion? a, SemanticVersion? b) => ReferenceEquals(a, b) || (a is not null && a.CompareTo(b) == 0);

   public static bool operator !=(SemanticVersion? a, SemanticVersion? b) => !(a == b);

   /// <summary>
   /// In both &lt; and &gt;, null ranks below every non-null version, in line with CompareTo
   /// returning 1 against null.
   /// </summary>
   public static bool operator <(SemanticVersion? a, SemanticVersion? b) => !ReferenceEquals(a, b) && (a is null || a.CompareTo(b) < 0);

   public static bool operator >(SemanticVersion? a, SemanticVersion? b) => !ReferenceEquals(a, b) && (b is null || b.CompareTo(a) < 0);

   public static bool operator <=(SemanticVersion? a, SemanticVersion? b) => a < b || a == b;

   public static bool operator >=(SemanticVersion? a, SemanticVersion? b) => a > b || a == b;

   /// <summary>
   /// Parse throws FormatException for malformed text and ArgumentNullException for null; TryParse
   /// reports the same failures as false with a null result.
   /// </summary>
   public static SemanticVersion Parse(string? version) => ParseImpl(version, true)!;

   public static bool TryParse(string? version, out SemanticVersion? result) {
      result = ParseImpl(version, false);
      return (result is not null);
   }

   /// <summary>
   /// Reads the numeric prefix with VersionRx. What follows a hyphen is a qualifier up to the first
   /// plus, with metadata after the plus; what follows a plus is metadata only. So 1.2-rc1+abc
   /// gives 1, 2, 0, 0, rc1, abc, while 1.2-3 gives revision 3 and no qualifier, because the regex
   /// takes a hyphen followed only by digits.
   /// </summary>
   private static SemanticVersion? ParseImpl(string? version, bool throwOnError) {
      if (version == null) {
         return throwOnError ? throw new ArgumentNullException(nameof(version)) : (SemanticVersion?)null;
      }

      if (string.IsNullOrWhiteSpace(version)) {
         return throwOnError ? throw InvalidVersion(version) : (SemanticVersion?)null;
      }

      // The pattern is anchored only at the start, so the match begins at index 0 and match.Length
      // is the index of the first unread character.
      Match match = VersionRx.Match(version);
      if (!match.Success) {
         return throwOnError ? throw InvalidVersion(version) : (SemanticVersion?)null;
      }

      // TryParse catches digit runs too large for int, such as 99999999999, which the regex still
      // accepts.
      if (!int.TryParse(match.Groups[1].Value, out int major)) {
         return throwOnError ? throw InvalidVersion(version, $"major: '{match.Groups[1].Value}'") : (SemanticVersion?)null;
      }
      int minor = 0;
      if (match.Groups[2].Success) {
         if (!int.TryParse(match.Groups[2].Value, out minor)) {
            return throwOnError ? throw InvalidVersion(version, $"minor: '{match.Groups[2].Value}'") : (SemanticVersion?)null;
         }
      }
      int patch = 0;
      if (match.Groups[3].Success) {
         if (!int.TryParse(match.Groups[3].Value, out patch)) {
            return throwOnError ? throw InvalidVersion(version, $"patch: '{match.Groups[3].Value}'") : (SemanticVersion?)null;
         }
      }
      int revision = 0;
      if (match.Groups[4].Success) {
         if (!int.TryParse(match.Groups[4].Value, out revision)) {
            return throwOnError ? throw InvalidVersion(version, $"revision: '{match.Groups[4].Value}'") : (SemanticVersion?)null;
         }
      }

      string qualifier = string.Empty;
      string metadata = string.Empty;
      // Text after the numbers must start with a hyphen or plus, so 1.2-3rc fails: the regex stops
      // after 3 and leaves r.
      if (match.Length < version.Length) {
         char c = version[match.Length];
         if (c != '-' && c != '+') {
            return throwOnError ? throw InvalidVersion(version, $"unexpected char: '{c}', at: {match.Length}") : (SemanticVersion?)null;
         }
         // A trailing separator with nothing after it, as in 1.2- or 1.2+, is rejected here
         // instead of producing an empty part.
         if (match.Length + 1 == version.Length) {
            return throwOnError
               ? throw InvalidVersion(version, $"malformed {(c == '-' ? "qualifier" : "metadata")}")
               : (SemanticVersion?)null;
         }
         string remaining = version[(match.Length + 1)..];

         // no qualifier
         if (c == '+') {
            metadata = remaining;
         } else {
            // Only the first plus splits, so any later plus stays in the metadata, where
            // IdentifierRx then rejects it.
            int i = remaining.IndexOf('+');
            if (i != -1 && i < remaining.Length) {
               qualifier = remaining[..i];
               metadata = remaining[(i + 1)..];
            } else {
               qualifier = remaining;
            }
         }
      }

      if (!string.IsNullOrEmpty(qualifier)) {
         if (!IdentifierRx.IsMatch(qualifier) || MalformedRx.IsMatch(qualifier)) {
            return throwOnError ? throw InvalidVersion(version, $"malformed qualifier: '{qualifier}'") : (SemanticVersion?)null;
         }
      }
      if (!string.IsNullOrEmpty(metadata)) {
         if (!IdentifierRx.IsMatch(metadata) || MalformedRx.IsMatch(metadata)) {
            return throwOnError ? throw InvalidVersion(version, $"malformed metadata: '{metadata}'") : (SemanticVersion?)null;
         }
      }
      // Validation is skipped: the numbers came from digit-only groups and so are non-negative,
      // and both strings were checked just above.
      return new(major, minor, patch, revision, qualifier, metadata, false);
   }

   private static Exception InvalidVersion(string? version) => new FormatException($"Invalid version: '{version}'");

   private static Exception InvalidVersion(string version, string reason) => new FormatException($"Invalid version: '{version}' -- {reason}");

   private static readonly Regex IdentifierRx = new("^(([0-9A-Za-z]+)|([0-9A-Za-z][0-9A-Za-z.-]+[0-9A-Za-z]))$");
   private static readonly Regex MalformedRx = new("[.|-]{2,}");
   /// <summary>
   /// Groups 1 to 4 hold major, minor, patch and revision. Minor and patch follow dots, revision
   /// follows a hyphen, and a group that does not match leaves 0 in ParseImpl.
   /// </summary>
   private static readonly Regex VersionRx = new(@"^(\d+)(?:\.(\d+))?(?:\.(\d+))?(?:\-(\d+))?");
   private static readonly Regex SnapshotRx = new(@"[-.]?SNAPSHOT$", RegexOptions.IgnoreCase);

   /// <summary>
   /// Points at a slice of the qualifier string by offset and length, so tokenizing allocates no
   /// substrings.
   /// </summary>
   private readonly struct Token : IComparable<Token> {
      private readonly Kind kind;
      private readonly string text;
      private readonly int offset;
      private readonly int length;

      public Token(Kind kind, string text, int offset, int length) {
         this.kind = kind;
         this.text = text;
         this.offset = offset;
         this.length = length;
      }

      /// <summary>
      /// The Empty token ranks below all others, and a text token ranks above a number token. A
      /// longer number ranks above a shorter one, which works because Tokenize strips leading
      /// zeros. After that, characters are compared one by one, ignoring case for text. For example
      /// 2 against 10 returns 1 - 2 = -1.
      /// </summary>
      public int CompareTo(Token other) {
         if (this.Equals(Empty) && other.Equals(Empty)) {
            return 0;
         }

         if (this.Equals(Empty)) {
            return -1;
         }

         if (other.Equals(Empty)) {
            return 1;
         }

         if (this.kind != other.kind) {
            return this.kind == Kind.Text ? 1 : -1;
         }

         if (this.kind == Kind.Number && this.length != other.length) {
            return this.length - other.length;
         }

         for (int i = 0; i < Math.Min(this.length, other.length); i++) {
            char c1 = this.text[this.offset + i];
            char c2 = other.text[other.offset + i];
            int diff = this.kind == Kind.Number
               ? c1.CompareTo(c2)
               : char.ToLowerInvariant(c1).CompareTo(char.ToLowerInvariant(c2));
            if (diff != 0) {
               return diff;
            }
         }

         // When one token is a prefix of the other, the shorter ranks lower, so rc is below rca.
         return this.length - other.length;
      }

      /// <summary>
      /// Tokenize yields this when a piece starts with a separator, as after two separators in a
      /// row.
      /// </summary>
      public static readonly Token Empty = new(Kind.Text, string.Empty, 0, 0);

      public enum Kind {
         Unknown,
         Number,
         Text
      }
   }

   /// <summary>
   /// Splits a qualifier into runs of digits and runs of letters. A hyphen or dot ends a run and is
   /// dropped, and a switch between digit and letter also ends one, so rc1.beta-02 gives rc, 1,
   /// beta, 2.
   /// </summary>
   private static IEnumerable<Token> Tokenize(string text) {
      int index = 0;
      while (index < text.Length) {
         int start = index;
         Token.Kind kind = Token.Kind.Unknown;
         bool isTokenSeparator = false;

         while (index < text.Length) {
            char c = text[index++];
            isTokenSeparator = (c == '-' || c == '.');
            if (isTokenSeparator) {
               break;
            }

            if (kind == Token.Kind.Unknown) {
               kind = (char.IsDigit(c) ? Token.Kind.Number : Token.Kind.Text);
            } else if ((kind == Token.Kind.Number && !char.IsDigit(c)) ||
                       (kind == Token.Kind.Text && !char.IsLetter(c))) {
               // Steps back so that the character which changed the kind starts the next token.
               index--;
               break;
            }
         }

         // This is the exclusive end index of the token; when a separator ended the run, index is
         // already one past that separator.
         int length = isTokenSeparator ? (index - 1) : index;
         if (kind is Token.Kind.Number or Token.Kind.Text) {
            if (kind == Token.Kind.Number) {
               // Strips leading zeros but keeps the last digit, so 007 becomes 7 and 000 becomes
               // 0.
               while (start < (length - 1) && text[start] == '0') {
                  start++;
               }
            }
            yield return new Token(kind, text, start, length - start);
         } else {
            yield return Token.Empty;
         }
      }
   }
}
#pragma warning restore MA0011
