/*
 * Maps a full-text search table in the FTS schema that holds a flattened copy of subject update
 * fields: names, birth date, NHS number, address, demographics and organisation. SubjectId and
 * OrganisationId are nullable foreign keys, so a row may link to no subject or organisation.
 * FtsTermFields names the columns offered as search terms.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;


namespace LordaLin.Imms.Data.Entities.FTS;

[FromEntityUpdate( typeof( SubjectUpdate ) )]
[Table( "_fts_SubjectUpdate", Schema = DataContext.FtsSchema )]
public class FTS_SubjectUpdate : FTS_ImmsEntityBase
{
    [ForeignKey( nameof( SubjectUpdate ) )]
    public long? SubjectId { get; set; }

    public string GivenNames { get; set; }
    public string Surname { get; set; }

    /// <summary>
    /// Dob and its display text are both listed as term fields, so the stored date and its
    /// formatted string can each match.
    /// </summary>
    public DateTimeOffset? Dob { get; set; }
    public string DobDisplay { get; set; }

    public string NhsNumber { get; set; }
    public bool? NhsOverride { get; set; }

    public string StreetAddress { get; set; }
    public string TownOrCity { get; set; }
    public string State { get; set; }
    public string PostalCode { get; set; }

    public string Ethnicity { get; set; }
    public string Race { get; set; }
    public string Iso2Code { get; set; }

    public string Gender { get; set; }
    public string Sex { get; set; }

    [ForeignKey( nameof( Organisation ) )]
    public long? OrganisationId { get; set; }
    public string OrganisationName { get; set; }
    public string OrganisationLabel { get; set; }

    public string CachedLabel { get; set; }

    /// <summary>
    /// Of the mapped properties, only NhsOverride and OrganisationId are missing from this list, so
    /// they are stored but never named as term fields.
    /// </summary>
    public override IEnumerable<string> FtsTermFields => [
        nameof(CachedLabel),
        nameof(SubjectId),
        nameof(GivenNames),
        nameof(Surname),
        nameof(Dob),
        nameof(DobDisplay),
        nameof(NhsNumber),
        nameof(StreetAddress),
        nameof(TownOrCity),
        nameof(State),
        nameof(PostalCode),
        nameof(Ethnicity),
        nameof(Race),
        nameof(Iso2Code),
        nameof(Gender),
        nameof(Sex),
        nameof(OrganisationName),
        nameof(OrganisationLabel)
    ];
}
