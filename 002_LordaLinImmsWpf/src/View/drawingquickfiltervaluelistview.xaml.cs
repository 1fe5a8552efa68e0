/*
 * Mirrors the view model's Items change set onto the UI thread and wraps each filter value model
 * in a DrawingQuickFilterValueListItem, which the ValueList control shows. Each wrapper starts
 * with its model's IsSelected value. Its ItemSelectCommand forwards the model to the view model's
 * SelectItemCommand and then flips the wrapper's own IsSelected flag.
 */
using DynamicData;
using DynamicData.Aggregation;
using DynamicData.Binding;
using LordaLin.Imms.Data;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Utilities;
using ReactiveUI;
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive;
using System.Windows.Controls;
using DataObject = LordaLin.Imms.Data.DataObject;

namespace LordaLin.Imms.Wpf.View;

[ContentPresentation(ContentId = "DrawingQuickFilterWindow.QuickFilterListContent")]
public partial class DrawingQuickFilterValueListView : UserControlView<DrawingQuickFilterValueListViewModel>
{
	/// <summary>
	/// One collection lives as long as the view. Bind applies each change set's adds, removes and
	/// moves to it, so ValueList always shows this same instance.
	/// </summary>
	private readonly IObservableCollection<DrawingQuickFilterValueListItem> quickFilterStates = new ObservableCollectionExtended<DrawingQuickFilterValueListItem>();

	public DrawingQuickFilterValueListView()
	{
		this.InitializeComponent();
	}

	protected override void OnViewModelChanged(CompositeDisposable disposables)
	{
		base.OnViewModelChanged(disposables);

		if (ViewModel is { } viewModel)
		{
			viewModel
			.Items
			.Connect()
			.ObserveOn(RxApp.MainThreadScheduler)
			.Transform(it =>
			{
				return new DrawingQuickFilterValueListItem(it, ViewModel);
			})
			.Bind(quickFilterStates)
			.Subscribe()
			.DisposeWith(disposables);
		}

		// Runs whether or not a view model is present; the field is one fixed collection, so every
		// call points ValueList at the same instance.
		ValueList
		.ItemsSource = quickFilterStates;
	}
}

internal class DrawingQuickFilterValueListItem : DataObject, IDisposable
{
	private readonly DrawingQuickFilterValueListViewModel viewModel;
	private readonly CompositeDisposable disposables;
	private bool isSelected;

	public ReactiveCommand<Unit, Unit> ItemSelectCommand { get; }
	public DrawingQuickFilterValueModel Model { get; }
	public bool IsSelected
	{
		get => isSelected;
		set => SetProperty(ref isSelected, value);
	}

	public DrawingQuickFilterValueListItem(DrawingQuickFilterValueModel model, DrawingQuickFilterValueListViewModel viewModel)
	{
		Model = model;
		this.viewModel = viewModel;
		this.disposables = new CompositeDisposable();
		IsSelected = model.IsSelected;

		ItemSelectCommand = ReactiveCommand.Create(OnItemClick);
	}

	public void Dispose()
	{
		disposables?.Dispose();
	}

	/// <summary>
	/// Sends the command first and then toggles the local flag. The wrapper reads Model.IsSelected
	/// only in its constructor, so after that the check state is kept here alone.
	/// </summary>
	private void OnItemClick()
	{
		viewModel.SelectItemCommand
		.InvokeCommand(Model);
		IsSelected = !IsSelected;
	}
}
