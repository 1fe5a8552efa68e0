/*
 * Records a baseline for property values and collection contents observed through reactive
 * subscriptions, and reports whether any of them has since changed. Callers must follow a
 * transaction protocol. BeginTransaction opens registration, the Track methods create entries
 * keyed by string and subscribe for later values, and EndTransaction freezes the baseline. After
 * that, IsPropertyModified, IsCollectionPropertyModified and HasChanges answer. Every update
 * passes through AddOrUpdate under one lock, and it raises OnChange for entries created with
 * notifyOnChange set.
 */
using DynamicData;
using DynamicData.Binding;
using FluentValidation.Results;
using LordaLin.Imms.ViewModels;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using ReactiveUI;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Threading;

#nullable enable

namespace LordaLin.Imms.Utilities
{
    public sealed class ChangeMonitor : IDisposable
    {
        /// <summary>
        /// Raised from inside AddOrUpdate while the lock is held, once per update of an already
        /// registered entry whose NotifyOnChange is true, whether or not the value actually
        /// differs.
        /// </summary>
        public event OnChangeEventHandler? OnChange;

        /// <summary>
        /// Starts as Uninitialized, so any Track call made before the first BeginTransaction
        /// throws.
        /// </summary>
        private TransactionState state;
        /// <summary>
        /// Holds every subscription made by the Track methods. BeginTransaction with reset and
        /// Reset dispose it and swap in a fresh one.
        /// </summary>
        private CompositeDisposable disposables = [];
        /// <summary>
        /// Keyed by PropertyKey or CollectionKey strings. Entries are added only while the state is
        /// Started and are removed only by Reset.
        /// </summary>
        private readonly Dictionary<string, ITrackableValue> trackedValues = [];
        private readonly Lock locker = new();

        public bool IsPropertyModified<TObject, TProperty>(
            TObject source,
            Expression<Func<TObject, TProperty>> propertyAccessor)
            where TObject : INotifyPropertyChanged
        {
            ArgumentNullException.ThrowIfNull(source);
            ArgumentNullException.ThrowIfNull(propertyAccessor);

            // Before EndTransaction, nothing counts as modified, so this returns false rather than
            // throwing even for untracked properties.
            if (state != TransactionState.Finished)
            {
                return false;
            }

            // The key depends only on the runtime type and member name, so it must match the key
            // TrackProperty built for the same type and accessor.
            var key = PropertyKey(source, propertyAccessor);

            using (locker.EnterScope())
            {
                if (!trackedValues.TryGetValue(key, out var trackedValue))
                {
                    // Once finished, asking about a property that was never registered is treated
                    // as a caller error.
                    throw new InvalidOperationException("Property with key: " + key + " is not tracked by change monitor");
                }

                return trackedValue?.IsModified ?? false;
            }
        }

        public bool IsCollectionPropertyModified<TInput>(ObservableCollection<TInput> collection)
        {
            ArgumentNullException.ThrowIfNull(collection);

            if (state != TransactionState.Finished)
            {
                return false;
            }

            // CollectionKey uses identity, so this finds an entry only when given the very
            // instance that was passed to TrackCollection.
            var key = CollectionKey(collection);

            using (locker.EnterScope())
            {
                if (!trackedValues.TryGetValue(key, out var trackedValue))
                {
                    throw new InvalidOperationException("Property with key: " + key + " is not tracked by change monitor");
                }

                return trackedValue?.IsModified ?? false;
            }
        }

        public IDisposable TrackProperty<TObject, TProperty>(
            TObject source,
            Expression<Func<TObject, TProperty>> propertyAccessor,
            IEqualityComparer<TProperty>? comparer = null,
            bool notifyOnChange = true)
            where TObject : INotifyPropertyChanged
        {
            ArgumentNullException.ThrowIfNull(source);
            ArgumentNullException.ThrowIfNull(propertyAccessor);

            var key = PropertyKey(source, propertyAccessor);

            // Each value the observable emits goes through AddOrUpdate under the same key. The
            // first emission must therefore arrive while a transaction is started, and later ones
            // update the entry.
            return source.WhenPropertyChanged(propertyAccessor)
                .Subscribe(value => AddOrUpdate(key, value.Value, comparer, notifyOnChange))
                .DisposeWith(disposables);
        }

        public IDisposable TrackCollection<TInput>(
            IObservableList<TInput> collection,
            IEqualityComparer<TInput>? typeComparer = null,
            bool notifyOnChange = true)
        {
            ArgumentNullException.ThrowIfNull(collection);

            var key = CollectionKey(collection);

            // Snapshots are compared as whole lists through this comparer, built on the optional
            // item comparer.
            var collectionComparer = new EqualityComparers.UnorderedCollectionComparer<TInput>(typeComparer);

            // Registers the current items immediately, which throws unless a transaction is
            // started. This makes the baseline exist even before the change set emits.
            AddOrUpdate(key, collection.Items.ToList(), collectionComparer, notifyOnChange); 

            return collection.Connect()
                .ToCollection()
                .Subscribe(newCollection => AddOrUpdate(key, newCollection.ToList(), collectionComparer, notifyOnChange))
                .DisposeWith(disposables);
        }

        public IDisposable TrackCollection<TInput>(
            ObservableCollection<TInput> collection,
            IEqualityComparer<TInput>? typeComparer = null,
            bool notifyOnChange = true)
             where TInput : INotifyPropertyChanged
        {
            ArgumentNullException.ThrowIfNull(collection);

            var key = CollectionKey(collection);

            var collectionComparer = new EqualityComparers.UnorderedCollectionComparer<TInput>(typeComparer);

            AddOrUpdate(key, collection.ToList(), collectionComparer, notifyOnChange);

            // AutoRefresh re-emits when an item raises PropertyChanged, so edits inside items
            // produce a new snapshot as well as adds and removes. That is why TInput must
            // implement INotifyPropertyChanged.
            return collection.ToObservableChangeSet()
                .AutoRefresh()
                .ToCollection()
                .Subscribe(newCollection => AddOrUpdate(key, newCollection.ToList(), collectionComparer, notifyOnChange))
                .DisposeWith(disposables);
        }

        public IDisposable TrackPropertyInCollection<TInput, TProperty>(
            IObservableList<TInput> collection,
            Expression<Func<TInput, TProperty>> propertyAccessor,
            IEqualityComparer<TProperty>? comparer = null,
            bool notifyOnChange = true)
             where TInput : INotifyPropertyChanged
        {
            ArgumentNullException.ThrowIfNull(collection);
            ArgumentNullException.ThrowIfNull(propertyAccessor);

            // The key is built from the list's runtime type, not from its items, so one entry
            // holds the projected values of all items.
            var key = PropertyKey(collection, propertyAccessor);

            var collectionComparer = new EqualityComparers.UnorderedCollectionComparer<TProperty>(comparer);

            var compiledAccessor = propertyAccessor.Compile();

            // The tracked value is the list of the property projected from every item. For
            // example, items with Qty 2 and 5 give [2, 5].
            AddOrUpdate(key, collection.Items.Select(compiledAccessor).ToList(), collectionComparer, notifyOnChange);

            return collection.Connect()
                .WhenPropertyChanged(propertyAccessor)
                .Subscribe(_ =>
                {
                    AddOrUpdate(key, collection.Items.Select(compiledAccessor).ToList(), collectionComparer, notifyOnChange);
                }).DisposeWith(disposables);
        }

        public void BeginTransaction(bool reset = true)
        {
            using (locker.EnterScope())
            {
                // Transactions do not nest. Calling this twice without EndTransaction throws.
                if (state == TransactionState.Started)
                {
                    throw CreateInvalidTransactionException();
                }

                // Reset here disposes subscriptions but keeps trackedValues, so old entries stay
                // queryable and stop updating unless tracked again. With reset false, existing
                // subscriptions keep feeding their entries.
                if (reset)
                {
                    try
                    {
                        disposables.Dispose();
                    }
                    catch (ObjectDisposedException)
                    {
                    }

                    disposables = new();
                    state = TransactionState.Uninitialized;
                }

                state = TransactionState.Started;
            }
        }

        public void EndTransaction(bool startTracking = true)
        {
            using (locker.EnterScope())
            {
                if (state != TransactionState.Started)
                {
                    throw CreateInvalidTransactionException();
                }

                // From here, Track calls can still update existing keys but cannot register new
                // ones.
                state = TransactionState.Finished;

                if (startTracking)
                {
                    // Marks every entry so later SetValue calls compare against the stored
                    // baseline instead of overwriting it. With startTracking false, entries keep
                    // absorbing new values as their baseline.
                    trackedValues.Values.ForAll(trackableValue => trackableValue.IsInitialized = true);
                }
            }
        }

        public void Reset()
        {
            using (locker.EnterScope())
            {
                try
                {
                    // Unlike BeginTransaction, this also clears every entry, returning the monitor
                    // to its state before the first transaction.
                    disposables.Dispose();
                }
                catch (ObjectDisposedException)
                {
                }

                disposables = new();
                trackedValues.Clear();
                state = TransactionState.Uninitialized;
            }
        }

        public void Dispose()
        {
            using (locker.EnterScope())
            {
                // Only the subscriptions are released. The entries and the state stay as they
                // were.
                disposables.Dispose();
            }
        }

        public bool HasChanges
        {
            get
            {
                using (locker.EnterScope())
                {
                    // False before the first EndTransaction, even if values have been updated.
                    // After that, true as soon as one entry differs from its baseline.
                    return state == TransactionState.Finished && 
                        trackedValues.Values.Any(x => x.IsModified);
                }
            }
        }

        private void AddOrUpdate<TInput>(
            string key,
            TInput value,
            IEqualityComparer<TInput>? comparer = null,
            bool notifyOnChange = true)
        {
            using (locker.EnterScope())
            {
                // No transaction has begun since construction or Reset, so no update is accepted,
                // not even one for an existing key.
                if (state == TransactionState.Uninitialized)
                {
                    throw CreateInvalidTransactionException();
                }

                // An existing key is updated in any non-Uninitialized state. This is how
                // subscription emissions after EndTransaction reach their entries.
                if (trackedValues.TryGetValue(key, out var existingTrackableValue))
                {
                    existingTrackableValue?.SetValue(value!);

                    if (existingTrackableValue?.NotifyOnChange is true)
                    {
                        OnChange?.Invoke();
                    }
                    return;
                }

                // A new key can only be created while Started. A first emission arriving after
                // EndTransaction throws here.
                if (state != TransactionState.Started)
                {
                    throw CreateInvalidTransactionException();
                }

                // The entry keeps the comparer and notify flag given at creation. Later calls with
                // the same key cannot change them.
                trackedValues.TryAdd(key, new TrackableValue<TInput>(value!, comparer, notifyOnChange));
            }
        }

        private static string PropertyKey<TObject, TProperty>(
            object source,
            Expression<Func<TObject, TProperty>> propertyAccessor)
        {
            // For example, source type Shop.Item with accessor x => x.Price yields
            // "Shop.Item:Price". The instance is not part of the key.
            return source.GetType().FullName + ":" + propertyAccessor.Body.GetMemberInfo()?.Name;
        }

        private static string CollectionKey<TObject>(TObject source)
        {
            // RuntimeHelpers.GetHashCode is the identity hash and ignores any overridden
            // GetHashCode, so equal-content collections that are different instances usually get
            // different keys.
            return $"{source!.GetType().FullName}:{RuntimeHelpers.GetHashCode(source)}";
        }

        private InvalidTransactionStateException CreateInvalidTransactionException()
            => new InvalidTransactionStateException("ChangeMonitor: Invalid transaction state: " + state);


        /// <summary>
        /// Uninitialized rejects all updates, Started allows registration and updates, and Finished
        /// allows updates and modification queries.
        /// </summary>
        private enum TransactionState 
        {
            Uninitialized,
            Started,
            Finished
        }

        public delegate void OnChangeEventHandler();

        public class InvalidTransactionStateException : Exception
        {
            public InvalidTransactionStateException(string message) : base(message)
            { }
        }
    }
}
