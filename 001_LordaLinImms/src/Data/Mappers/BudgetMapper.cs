/*
 * Copies a budget and its line items between client DTO and entity form in both directions. After
 * EntityWithIdMapper handles the base part, the contract, device and users are converted by type
 * through the mapper, and the Items collection is rebuilt element by element. Dates,
 * life-expectancy settings, status and type are assigned directly.
 */
namespace LordaLin.Imms.Data.Mappers;

internal static class BudgetMapper {
    internal static Entities.Budget Map(Client.Budget_DTO input, Entities.Budget output, IMapper mapper) {
        EntityWithIdMapper.Map(input, output, mapper);

        output.CalculationType = input.CalculationType;
        output.Contract = mapper.Map<Entities.Contract>(input.Contract);
        output.Created = input.Created;
        output.CreatedBy = mapper.Map<Entities.User>(input.CreatedBy);
        output.DefaultLifeExpectancyDays = input.DefaultLifeExpectancyDays;
        output.Description = input.Description;
        output.Device = mapper.Map<Entities.Device>(input.Device);
        // StartDate and EndDate are copied independently, and no ordering between them is checked
        // here.
        output.EndDate = input.EndDate;
        // Null Items stays null. Otherwise each item DTO is mapped to a BudgetItem, and the fresh
        // set replaces the budget's previous items, so items absent from the DTO are not kept.
        output.Items = input.Items?.Map<Entities.BudgetItem>(mapper).ToObservableHashSet();
        output.LifeExpectancyType = input.LifeExpectancyType;
        output.Name = input.Name;
        output.StartDate = input.StartDate;
        output.Status = input.Status;
        output.Type = input.Type;
        output.Updated = input.Updated;
        output.UpdatedBy = mapper.Map<Entities.User>(input.UpdatedBy);
        output.Uuid = input.Uuid;

        return output;
    }

    internal static Client.Budget_DTO Map(Entities.Budget input, Client.Budget_DTO output, IMapper mapper) {
        EntityWithIdMapper.Map(input, output, mapper);

        output.CalculationType = input.CalculationType;
        output.Contract = mapper.Map<Client.Contract_DTO>(input.Contract);
        output.Created = input.Created;
        output.CreatedBy = mapper.Map<Client.User_DTO>(input.CreatedBy);
        output.DefaultLifeExpectancyDays = input.DefaultLifeExpectancyDays;
        output.Description = input.Description;
        output.Device = mapper.Map<Client.Device_DTO>(input.Device);
        output.EndDate = input.EndDate;
        // Items become an array in the enumeration order of the entity's set.
        output.Items = input.Items?.Map<Client.BudgetItem_DTO>(mapper).ToArray();
        output.LifeExpectancyType = input.LifeExpectancyType;
        output.Name = input.Name;
        output.StartDate = input.StartDate;
        output.Status = input.Status;
        output.Type = input.Type;
        output.Updated = input.Updated;
        output.UpdatedBy = mapper.Map<Client.User_DTO>(input.UpdatedBy);
        output.Uuid = input.Uuid;

        return output;
    }
}
