/*
 * Groups four price totals into a value that an owning entity embeds. The [Owned] attribute makes
 * EF treat it as owned wherever it appears, and its static Configure nests each Price as an owned
 * type beneath it.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System.ComponentModel.DataAnnotations;

namespace LordaLin.Imms.Data.Entities
{
    [Owned]
    public class ChargeSummary : DataComponent
    {
        /// <summary>
        /// Starts true, so a newly created summary reads as defined before anything else is set.
        /// </summary>
        private bool _defined = true;
        private Price _grandTotal;
        private Price _totalBillableLaborCharge;
        private Price _totalMaterialUsage;
        private Price _totalMiscellaneousExpense;

        [DataComponentDefined]
        [Required]
        public bool Defined
        {
            get { return _defined; }
            set { SetProperty(ref _defined, value); }
        }
        public Price GrandTotal
        {
            get { return _grandTotal; }
            set { SetProperty(ref _grandTotal, value); }
        }
        public Price TotalBillableLaborCharge
        {
            get { return _totalBillableLaborCharge; }
            set { SetProperty(ref _totalBillableLaborCharge, value); }
        }
        public Price TotalMaterialUsage
        {
            get { return _totalMaterialUsage; }
            set { SetProperty(ref _totalMaterialUsage, value); }
        }
        public Price TotalMiscellaneousExpense
        {
            get { return _totalMiscellaneousExpense; }
            set { SetProperty(ref _totalMiscellaneousExpense, value); }
        }

        /// <summary>
        /// Generic over the owner so any entity can reuse it. The owner calls OwnsOne for its
        /// ChargeSummary and passes that builder here, and this method then owns each of the four
        /// Prices through Price.Configure.
        /// </summary>
        public static void Configure<TEntity>(OwnedNavigationBuilder<TEntity, ChargeSummary> entity)
            where TEntity : class
        {
            Price.Configure(entity.OwnsOne(p => p.GrandTotal));
            Price.Configure(entity.OwnsOne(p => p.TotalBillableLaborCharge));
            Price.Configure(entity.OwnsOne(p => p.TotalMaterialUsage));
            Price.Configure(entity.OwnsOne(p => p.TotalMiscellaneousExpense));
        }
    }
}
