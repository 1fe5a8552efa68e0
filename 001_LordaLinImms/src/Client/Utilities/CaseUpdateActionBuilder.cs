/*
 * Links attribute values to their SR entity for any update action whose type satisfies the
 * EntityUpdateAction constraint over the SR attribute DTOs, so one builder serves several action
 * types. Each added value has its Sr property set to EntityRef before the
 * EntityUpdateActionBuilder base receives it. The case is picked by the value's runtime type among
 * the six SR attribute DTO kinds. A value of any other type throws and never reaches the base. For
 * deletions only SRAttributeFile_DTO values are linked; the rest go to the base unchanged.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace LordaLin.Imms.Client.Utilities
{
    [SuppressMessage("ReSharper", "UnusedMember.Global")]
    public sealed class
        CaseUpdateActionBuilder<TAction> : EntityUpdateActionBuilder<TAction, SR_MDTO, SRAttributeString_DTO,
            SRAttributeLong_DTO, SRAttributeDouble_DTO, SRAttributeChoice_DTO, SRAttributeDatetime_DTO,
            SRAttributeFile_DTO, SRUpdate_MDTO> where
            TAction : EntityUpdateAction<SR_MDTO, SRAttributeString_DTO, SRAttributeLong_DTO,
                SRAttributeDouble_DTO, SRAttributeChoice_DTO, SRAttributeDatetime_DTO,
                SRAttributeFile_DTO, SRUpdate_MDTO>
    {
        public CaseUpdateActionBuilder(TAction action) : base(action)
        {
        }

        protected override void AddValue(EavValue_DTO value, EavDatatype type)
        {
            switch (value)
            {
                case SRAttributeLong_DTO srAttributeLongDto:
                    srAttributeLongDto.Sr = EntityRef;
                    break;
                case SRAttributeChoice_DTO srAttributeChoiceDto:
                    srAttributeChoiceDto.Sr = EntityRef;
                    break;
                case SRAttributeDatetime_DTO srAttributeDatetimeDto:
                    srAttributeDatetimeDto.Sr = EntityRef;
                    break;
                case SRAttributeDouble_DTO srAttributeDoubleDto:
                    srAttributeDoubleDto.Sr = EntityRef;
                    break;
                case SRAttributeString_DTO srAttributeStringDto:
                    srAttributeStringDto.Sr = EntityRef;
                    break;
                case SRAttributeFile_DTO srAttributeFileDto:
                    srAttributeFileDto.Sr = EntityRef;
                    break;
                default:
                    // The EavDatatype argument only names the failing parameter; it does not drive
                    // the match.
                    throw new ArgumentOutOfRangeException(type.ToString());
            }

            base.AddValue(value, type);
        }

        protected override void AddDeletedValue(EavValue_DTO value)
        {
            if (value is SRAttributeFile_DTO srAttributeFileDto)
            {
                srAttributeFileDto.Sr = EntityRef;
            }

            base.AddDeletedValue(value);
        }
    }
}
