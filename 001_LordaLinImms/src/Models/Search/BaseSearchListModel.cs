/*
 * Common shape of a search result row. Id and Name are fixed at construction. Four custom
 * attribute values sit beside their attribute names, together with an update description.
 * Subclasses override Match, MatchingIds and MatchingFields, and the base versions return empty
 * values. Two rows are equal when they have the same Id and the same runtime type.
 */
namespace LordaLin.Imms.Models.Search;

public class BaseSearchListModel : IEquatable<BaseSearchListModel>, IEntityListModel
{
    public long Id { get; }

    public string Name { get; }

    public string DoubleField { get; set; }

    public string LongField { get; set; }

    public string StringField { get; set; }

    public string FileField { get; set; }

    public string DoubleAttributeName { get; set; }

    public string LongAttributeName { get; set; }

    public string StringAttributeName { get; set; }

    public string FileAttributeName { get; set; }

    public string UpdateDescription { get; set; }

    public virtual string Match => string.Empty;

    public virtual IEnumerable<string> MatchingIds => [];

    public virtual IEnumerable<string> MatchingFields => [];

    public bool IsIdentitySubstringMatch { get; set; }

    public ICollection<string> IdSnippets { get; set; } = [];

    public ICollection<string> FieldSnippets { get; set; } = [];

    protected BaseSearchListModel(long id, string name)
    {
        Id = id;
        Name = name;
    }

    public bool Equals(BaseSearchListModel other)
    {
        // The type check keeps different result kinds apart. An asset row with Id 5 and a case row
        // with Id 5 are not equal.
        return other is not null && (ReferenceEquals(this, other) || (Id == other.Id && GetType() == other.GetType()));
    }

    public override bool Equals(object obj)
    {
        return ReferenceEquals(this, obj) || (obj is BaseSearchListModel other && Equals(other));
    }

    public override int GetHashCode()
    {
        // Mixes in the same two values Equals compares, so equal rows hash the same.
        return HashCode.Combine(Id, GetType().GetHashCode());
    }
}
