/*
 * Converts an SR history record between entity and DTO form, filling the caller's output and
 * returning it. After EntityWithIdMapper copies the base members, related records such as
 * Category, Contract, CreatedBy, Location, Priority, Sr and State are each converted through the
 * mapper. Scalar members like Created, Name, Number and Transaction are copied as they are. Six
 * typed field collections are rebuilt item by item, and each item in them maps its History back
 * through the mapper to a history.
 */
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Client;
using System.Linq;
using System.Security.Cryptography.X509Certificates;


namespace LordaLin.Imms.Data.Mappers
{
    internal static class SRHistoryMapper
    {
        internal static SRHistory Map(
       SRHistory_DTO input,
       SRHistory output,
       IMapper mapper)
        {
            EntityWithIdMapper.Map(input, output, mapper);
            output.Category = mapper.Map<SRCategory>(input.Category);
            // Each typed field collection uses ?., so a null input collection leaves the output's
            // collection null. A non-null one is mapped element by element through the Map
            // extension and then passed to ToObservableHashSet.
            output.ChoiceFields = input.ChoiceFields?.Map<SRHistoryChoice>(mapper).ToObservableHashSet();
            output.Contract = mapper.Map<Contract>(input.Contract);
            // Plain values such as dates, names and numbers are assigned directly with no
            // conversion, so both sides must declare assignment-compatible types for this to
            // compile.
            output.Created = input.Created;
            output.CreatedBy = mapper.Map<User>(input.CreatedBy);
            output.DoubleFields = input.DoubleFields?.Map<SRHistoryDouble>(mapper).ToObservableHashSet();
            output.FileFields = input.FileFields?.Map<SRHistoryFile>(mapper).ToObservableHashSet();
            output.LastModified = input.LastModified;
            output.Location = mapper.Map<Location>(input.Location);
            output.LongFields = input.LongFields?.Map<SRHistoryLong>(mapper).ToObservableHashSet();
            output.Name = input.Name;
            output.Number = input.Number;
            output.Priority = mapper.Map<Priority>(input.Priority);
            output.ReportedOn = input.ReportedOn;
            output.Sr = mapper.Map<SR>(input.Sr);
            // The State reference goes through the mapper like the other related records, not by
            // direct assignment.
            output.State = mapper.Map<SRState>(input.State);
            output.StringFields = input.StringFields?.Map<SRHistoryString>(mapper).ToObservableHashSet();
            output.TimeFields = input.TimeFields?.Map<SRHistoryDatetime>(mapper).ToObservableHashSet();
            output.Transaction = input.Transaction;
            return output;
        }

        internal static SRHistory_DTO Map(
        SRHistory input,
        SRHistory_DTO output,
        IMapper mapper)
        {
            EntityWithIdMapper.Map(input, output, mapper);
            output.Category = mapper.Map<SRCategory_DTO>(input.Category);
            // In this direction every typed field collection becomes an array for the client side,
            // again staying null when the entity's collection is null.
            output.ChoiceFields = input.ChoiceFields?.Map<SRHistoryChoice_DTO>(mapper).ToArray();
            output.Contract = mapper.Map<Contract_DTO>(input.Contract);
            output.Created = input.Created;
            output.CreatedBy = mapper.Map<User_DTO>(input.CreatedBy);
            output.DoubleFields = input.DoubleFields?.Map<SRHistoryDouble_DTO>(mapper).ToArray();
            output.FileFields = input.FileFields?.Map<SRHistoryFile_DTO>(mapper).ToArray();
            output.LastModified = input.LastModified;
            output.Location = mapper.Map<Location_DTO>(input.Location);
            output.LongFields = input.LongFields?.Map<SRHistoryLong_DTO>(mapper).ToArray();
            output.Name = input.Name;
            output.Number = input.Number;
            output.Priority = mapper.Map<Priority_DTO>(input.Priority);
            output.ReportedOn = input.ReportedOn;
            output.Sr = mapper.Map<SR_DTO>(input.Sr);
            output.State = mapper.Map<SRState_DTO>(input.State);
            output.StringFields = input.StringFields?.Map<SRHistoryString_DTO>(mapper).ToArray();
            output.TimeFields = input.TimeFields?.Map<SRHistoryDatetime_DTO>(mapper).ToArray();
            // Transaction is copied as is, matching the entity-side method above.
            output.Transaction = input.Transaction;
            return output;
        }
    }
}
