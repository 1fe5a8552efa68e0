/*
 * Holds a device's connection rows in ConnectionsSource, read through the Connections observable
 * list, plus a change-notifying ShowConnections flag generated from the [Reactive] field.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using DynamicData;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Utilities;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace LordaLin.Imms.Models;

public sealed partial class DeviceConnectionsModel : ReactiveObject
{
    [Reactive] private bool showConnections;
    public IObservableList<DeviceConnectionListModel> Connections => ConnectionsSource.AsObservableList();
    public readonly SourceList<DeviceConnectionListModel> ConnectionsSource = new();
}
