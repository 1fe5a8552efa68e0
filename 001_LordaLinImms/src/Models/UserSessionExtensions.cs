/*
 * Sends load models and contract sync ids to the storage object that matches a loader type.
 * Contract uses ContractLoadStorage, ProductionCell uses ProductionCellLoadStorage, and the
 * getters give other types nothing. When the storage or its collection is missing, the getters
 * return a new empty set, so they never return null.
 */
using LordaLin.Imms.Utilities.DataLoader;
using System;
using System.Collections.Generic;

namespace LordaLin.Imms.Models;

public static class UserSessionExtensions
{
    public static ICollection<ContractStoreModel>  GetDataLoaderTypeLoadModels(this UserSession userSession)
    {
        // In the stored case the storage's own collection is returned. An empty fallback set is
        // detached, so items added to it are not saved.
        return userSession.DataLoaderType switch
        {
            DataLoaderType.Contract => userSession.ContractLoadStorage?.ContractStoreModels ?? new HashSet<ContractStoreModel>(),
            DataLoaderType.ProductionCell => userSession.ProductionCellLoadStorage?.Models ?? new HashSet<ContractStoreModel>(),
            _ => new HashSet<ContractStoreModel>()
        };
    }

    /// <summary>
    /// Replaces the whole storage object with a new one that holds only the given models; other
    /// members, such as its ContractSyncIds, start as the new object sets them. ByAssignment,
    /// ByCategory and UserCases are ignored, and any other value throws.
    /// </summary>
    public static void SetDataLoaderTypeLoadModels(this UserSession userSession, ICollection<ContractStoreModel> contractStoreModels)
    {
        switch (userSession.DataLoaderType)
        {
            case DataLoaderType.ProductionCell:
                {
                    userSession.ProductionCellLoadStorage = new ProductionCellLoadStorage { Models = contractStoreModels };
                    break;
                }
            case DataLoaderType.Contract:
                {
                    userSession.ContractLoadStorage = new ContractLoadStorage
                    {
                        ContractStoreModels = contractStoreModels
                    };
                    break;
                }
            case DataLoaderType.ByAssignment:
            case DataLoaderType.ByCategory:
            case DataLoaderType.UserCases:
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// Picks the storage by the session's current DataLoaderType, while the next method picks it by
    /// the type passed in.
    /// </summary>
    public static ISet<long> GetDataLoaderTypeContractSyncIds(this UserSession userSession)
    {
        return userSession.DataLoaderType switch
        {
            DataLoaderType.Contract => userSession.ContractLoadStorage?.ContractSyncIds ?? new HashSet<long>(), 
            DataLoaderType.ProductionCell => userSession.ProductionCellLoadStorage?.ContractSyncIds ?? new HashSet<long>(),
            _ => new HashSet<long>()
        };        
    }
    
    public static ISet<long> GetContractSyncIdsForDataLoaderType(this UserSession userSession, DataLoaderType dataLoaderType)
    {
        return dataLoaderType switch
        {
            DataLoaderType.Contract => userSession.ContractLoadStorage?.ContractSyncIds ?? new HashSet<long>(),
            DataLoaderType.ProductionCell => userSession.ProductionCellLoadStorage?.ContractSyncIds ?? new HashSet<long>(),
            _ => new HashSet<long>()
        };
    }
}
