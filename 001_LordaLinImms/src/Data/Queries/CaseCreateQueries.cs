/*
 * EF Core query extensions on DbContext gather the data needed to create a case: a template record
 * with its related graph, the contract's default job number, enabled priorities, assignable users
 * and their permissions, and the persons who may be notified. Several methods run inside session
 * cache factories, so their results are built once per key and reused until the entry expires,
 * while the others query the database on every call. GetCaseAssignableUserPermissionsAsync
 * produces the dictionary that IsCaseNotifiablePerson reads, and GetCasePersonsAsync supplies the
 * persons to test against it. Every database call passes the cancellation token through.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Data.Queries
{
    public static class CaseCreateQueries
    {
        /// <summary>
        /// Returns null when no row has the given Id. The result is tracked by the context, unlike
        /// the cached queries below, and brings in the contract calendar, category behaviors, both
        /// service-term cost paths, symptoms at record and device level, assignees and notification
        /// subscribers in one query.
        /// </summary>
        public static Task<SR> GetCaseTemplateForCreateAsync( this DbContext dc, long templateId, CancellationToken ct )
        {
            return dc.Set<SR>()
                .Include( it => it.Contract.Calendar )
                .Include( it => it.Category.DefaultBehaviors )
                .Include( it => it.Priority.PriorityServiceTerms.EstimatedCost )
                .Include( it => it.Priority.Contract.ContractServiceTerms.EstimatedCost )
                .Include( it => it.JobNumber )
                .Include( it => it.Symptoms ).ThenInclude( it => it.Symptom )
                .Include( it => it.Devices ).ThenInclude( it => it.Symptoms ).ThenInclude( it => it.Symptom )
                .Include( it => it.Devices ).ThenInclude( it => it.ResolveBefore )
                .Include( it => it.Assigned ).ThenInclude( it => it.User )
                .Include( it => it.PersonNotificationSubscribers ).ThenInclude( it => it.Person )
                .GetCustomFieldValues( false )
                .FirstOrDefaultAsync( it => it.Id == templateId, ct );
        }

        public static Task<JobNumber> GetDefaultCaseJobNumberAsync( this DbContext dc, long contractId, long? locationId, CancellationToken ct )
        {
            // The cache key uses locationId ?? 0, so a call with no location and a call with
            // location 0 share one entry per contract in the user-scoped cache.
            return SessionMemoryCache.User.GetOrCreateAsync( CacheKey.For( typeof( CaseCreateQueries ), nameof( GetDefaultCaseJobNumberAsync ), contractId, locationId ?? 0 ), async entry =>
            {
                entry.WithProlongedExpiration();

                // A location-specific default wins over the contract default. For example, with
                // contract 5 and location 9, an enabled default job number on the ContractLocation
                // row for (5, 9) is returned; otherwise the lookup falls through to contract 5's
                // own default.
                if( locationId.HasValue )
                {
                    JobNumber defaultJobNumber = await dc.Set<ContractLocation>()
                        .Where( it => it.Contract.Id == contractId &&
                                      it.Location.Id == locationId.Value &&
                                      !it.DefaultJobNumber.Disabled )
                        .Select( it => it.DefaultJobNumber )
                        .FirstOrDefaultAsync( ct );

                    // Null here covers both a missing ContractLocation row and one whose default
                    // is disabled, so the contract-level default is tried next.
                    if( defaultJobNumber != null )
                        return defaultJobNumber;
                }

                // Returns null when the contract does not exist or its default job number is
                // disabled.
                return await dc.Set<Contract>()
                    .Where( it => it.Id == contractId &&
                                  !it.DefaultJobNumber.Disabled )
                    .Select( it => it.DefaultJobNumber )
                    .FirstOrDefaultAsync( ct );
            } );
        }

        public static Task<List<Priority>> GetContractPrioritiesAsync( this DbContext dc, long contractId, CancellationToken ct )
        {
            // Priorities that are disabled or carry the IsReference sync flag are excluded.
            // Identity resolution without tracking makes priorities that share a contract point to
            // one Contract instance rather than separate copies.
            return dc.Set<Priority>()
                .Include( it => it.Contract.Calendar.Holidays )
                .Include( it => it.PriorityServiceTerms.EstimatedCost )
                .Include( it => it.Contract.ContractServiceTerms.EstimatedCost )
                .Where( it => !it.Disabled &&
                              !it.SyncStatus.HasFlag( DataSyncStatus.IsReference ) &&
                              it.ContractId == contractId )
                .AsNoTrackingWithIdentityResolution()
                .ToListAsync( ct );
        }

        public static Task<List<User>> GetCaseAssignableUsersAsync( this DbContext dc, long contractId, CancellationToken ct )
        {
            var permissions = dc.Set<UserPermission>();
            var users = dc.Set<User>();

            // A user qualifies by being enabled and holding a Read-mode CaseCanBeAssigned
            // permission that is either global or lists this contract; the result is sorted by
            // FullName.
            return permissions
                .Join( users, permission => permission.UserId, user => user.Id, ( permission, user ) => new { Permission = permission, User = user } )
                .Where( it => it.User.Status == UserStatus.Enabled &&
                              it.Permission.Mode == PermissionMode.Read &&
                              it.Permission.Entity == PermissionTypes.CaseCanBeAssigned &&
                              ( it.Permission.Global || it.Permission.Contracts.Any( contractPermission => contractPermission.ContractId == contractId ) ) )
                .Select( it => it.User )
                .OrderBy( it => it.FullName )
                .ToListAsync( ct );
        }

        /// <summary>
        /// Checks three sources in order and stops at the first that has an enabled job number: job
        /// numbers linked to the contract; then, only when AllowNonCustomerJobNumbers is set, all
        /// enabled job numbers; then those of the contracting agent, or the customer if there is no
        /// agent.
        /// </summary>
        public static async Task<bool> HasCaseJobNumbersAsync( this DbContext dc, Contract contract, CancellationToken ct )
        {
            int count = await dc.Set<ContractJobNumber>()
                .Where( it => it.ContractId == contract.Id &&
                              !it.JobNumber.Disabled )
                .Select( it => it.JobNumber )
                .CountAsync( ct );

            if( count > 0 )
                return true;

            // Example: a contract with no linked job numbers and AllowNonCustomerJobNumbers false
            // keeps count at 0, skips this query and goes on to the customer lookup.
            if( contract.AllowNonCustomerJobNumbers )
                count = await dc.Set<JobNumber>().Where( it => !it.Disabled ).CountAsync( ct );

            if( count > 0 )
                return true;

            // Reads the organization from the database by contract.Id instead of using navigation
            // properties on the argument, so the passed contract only needs its Id and
            // AllowNonCustomerJobNumbers set.
            Organization customer = await dc.Set<Contract>()
                .Where( it => it.Id == contract.Id )
                .Select( it => it.ContractingAgent ?? it.Customer )
                .FirstOrDefaultAsync( ct );

            // False when the contract row is missing or it has neither a contracting agent nor a
            // customer.
            return customer != null && await dc.Set<JobNumber>().AnyAsync( it => it.CustomerId == customer.Id && !it.Disabled, ct );
        }

        /// <summary>
        /// Keyed by contract only, so every user of the session cache shares one entry per
        /// contract. Global and contract-scoped permissions must both meet the Read mode, user and
        /// enabled checks.
        /// </summary>
        public static Task<Dictionary<long, UserPermission>> GetCaseAssignableUserPermissionsAsync( this DbContext dc, long contractId, CancellationToken ct )
        {
            // Each value is a user's permission with its Contracts loaded, keyed by UserId, which
            // is the form IsCaseNotifiablePerson reads; the rows are not tracked.
            return SessionMemoryCache.Default.GetOrCreateAsync( CacheKey.For( typeof( CaseCreateQueries ), nameof( GetCaseAssignableUserPermissionsAsync ), contractId ), async entry =>
            {
                entry.WithProlongedExpiration();

                return await dc.Set<UserPermission>()
                    .Include( it => it.Contracts )
                    .Where( it => it.Entity == PermissionTypes.CaseCanBeAssigned &&
                                  it.Mode == PermissionMode.Read &&
                                  it.UserId.HasValue &&
                                  it.User.Status == UserStatus.Enabled &&
                                  ( it.Global ||
                                    it.Contracts.Any( permissionContract => permissionContract.ContractId == contractId ) ) )
                    .AsNoTracking()
                    .ToDictionaryAsync( permission =>
                    {
                        // A permission with no user is filtered out above; should one reach this
                        // point it fails the whole load. The unique (UserId, Entity, Mode) index
                        // leaves one Read permission per user, so the keys are unique.
                        if( !permission.UserId.HasValue )
                            throw new InvalidOperationException( "A case-assignable permission must reference a user." );

                        return permission.UserId.Value;
                    }, ct );
            } );
        }

        // Null permissions mean no user-scoped restriction.
        public static bool IsCaseNotifiablePerson( this Person person,
            IReadOnlyDictionary<long, UserPermission> permissions,
            long contractId )
        {
            // The dictionary is keyed by UserId but looked up with person.Id, so a User is matched
            // through its own Id as a Person.
            var permission = permissions.GetValueOrDefault( person.Id );

            // Example: a User with no entry in the dictionary is rejected, while a plain Person
            // with no entry is accepted by the null branch below.
            if( person is User && permission == null )
                return false;

            // A permission that is present is checked again against contractId, so a permission
            // listing only other contracts yields false even if the dictionary was built for a
            // different contract.
            return permission == null || permission.Global ||
                   permission.Contracts.Any( it => it.ContractId == contractId );
        }

        public static Task<List<Person>> GetCasePersonsAsync( this DbContext dc, CancellationToken ct )
        {
            // Loads every Person row, untracked, into one shared entry of the default session
            // cache, so all contracts and callers see the same list until it expires.
            return SessionMemoryCache.Default.GetOrCreateAsync( CacheKey.For( typeof( CaseCreateQueries ), nameof( GetCasePersonsAsync ), string.Empty ), async entry =>
            {
                entry.WithProlongedExpiration();
                return await dc.Set<Person>().AsNoTracking().ToListAsync( ct );
            } );
        }
    }
}
