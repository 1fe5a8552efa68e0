/*
 * Generic base for entities that link one category to one state machine. Derived classes fix the
 * two concrete types through the constraints.
 */
namespace LordaLin.Imms.Data.Entities
{
    public abstract class CategoryStateMachineLink<TEntityStateMachine, TEntityCategory>
        : EntityWithId
        where TEntityStateMachine : EntityStateMachine
        where TEntityCategory : EntityCategory
    {
        private TEntityCategory? _category;
        private TEntityStateMachine? _machine;

        /// <summary>
        /// CategoryId and MachineId follow EF's navigation-name-plus-Id convention, so EF takes
        /// them as the foreign keys of Category and Machine.
        /// </summary>
        public long? CategoryId { get; set; }
        public TEntityCategory? Category
        {
            get { return _category; }
            set { SetProperty(ref _category, value); }
        }
        public long? MachineId { get; set; }
        public TEntityStateMachine? Machine
        {
            get { return _machine; }
            set { SetProperty(ref _machine, value); }
        }
    }
}
