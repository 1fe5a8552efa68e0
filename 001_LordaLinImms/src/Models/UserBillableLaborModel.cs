/*
 * Pairs a user with an optional billable labor model and exposes the user's id and a display name
 * with " *" appended. It also holds an internal hook flag and a subscription bag.
 */
using System.Reactive.Disposables;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Models;

public sealed class UserBillableLaborModel
{
    public UserBillableLaborModel(User user, BillableLaborModel? model)
    {
        User = user;
        Model = model;
        Subscriptions = new CompositeDisposable();
    }

    public User User { get; }

    public BillableLaborModel? Model { get; set; }

    public long UserId { get { return User.Id; } }

    public string UserNameRequired { get { return User.FullName + " *"; } }

    internal bool IsHooked { get; set; }

    internal CompositeDisposable Subscriptions { get; }
}
