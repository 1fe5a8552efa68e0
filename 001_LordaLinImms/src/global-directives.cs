global using SkiaSharp;

global using System;
global using System.Collections.Concurrent;
global using System.Collections.Generic;
global using System.Collections.Immutable;
global using System.Diagnostics;
global using System.Diagnostics.CodeAnalysis;
global using System.Globalization;
global using System.IO;
global using System.Reflection;
global using System.Reactive;
global using System.Reactive.Disposables;
global using System.Reactive.Linq;
global using System.Reactive.Subjects;
global using System.Text;
global using System.Text.Json;
global using System.Text.RegularExpressions;
global using System.Threading;
global using System.Threading.Tasks;


global using CsvHelper;
global using CsvHelper.Configuration.Attributes;

global using DynamicData;
global using DynamicData.Binding;

global using FluentValidation;

global using Microsoft.Data.Sqlite;
global using Microsoft.EntityFrameworkCore;
global using Microsoft.EntityFrameworkCore.ChangeTracking;
global using Microsoft.EntityFrameworkCore.Query;
global using Microsoft.Extensions.Caching.Memory;
global using Microsoft.Extensions.Configuration;
global using Microsoft.Extensions.DependencyInjection;
global using Microsoft.Extensions.Hosting;
global using Microsoft.Extensions.Logging;
global using Microsoft.Maui.Controls;
global using Microsoft.Maui.Controls.Hosting;
global using Microsoft.Maui.Dispatching;
global using Microsoft.Maui.Graphics;
global using Microsoft.Maui.LifecycleEvents;
global using Microsoft.Maui.Storage;
global using Microsoft.Maui.Platform;

global using LordaLin.Imms.Client;
global using LordaLin.Imms.Data;
global using LordaLin.Imms.Diagnostics;
global using LordaLin.Imms.Models;
global using LordaLin.Imms.Services;
global using LordaLin.Imms.ViewModels;
global using LordaLin.Imms.Views;

global using static Microsoft.Extensions.Logging.LoggerMessage;

global using System.Collections.ObjectModel;
global using System.ComponentModel.DataAnnotations;
global using System.ComponentModel.DataAnnotations.Schema;
global using System.Data;
global using System.Data.Common;
global using System.IO.Compression;
global using System.Net;
global using System.Runtime.Serialization;
global using Microsoft.EntityFrameworkCore.Metadata.Builders;
global using Microsoft.EntityFrameworkCore.Storage;
global using JetBrains.Annotations;

global using LordaLin.Imms;
global using LordaLin.Imms.Actions;
global using LordaLin.Imms.Actions.Helpers;
global using LordaLin.Imms.Actions.Network;
global using LordaLin.Imms.Actions.Queue;
global using LordaLin.Imms.Actions.Queue.SnapshotProcessors;
global using LordaLin.Imms.Actions.Search;
global using LordaLin.Imms.Actions.Search.Extensions;
global using LordaLin.Imms.Actions.Utility;
global using LordaLin.Imms.Bootstrap.Extensions;
global using LordaLin.Imms.Client.Extensions;
global using LordaLin.Imms.Client.Utilities;
global using LordaLin.Imms.CompiledModel;
global using LordaLin.Imms.Data.Entities;
global using LordaLin.Imms.Data.Entities.FTS;
global using LordaLin.Imms.Data.Extensions;
global using LordaLin.Imms.Data.Extensions.Permissions;
global using LordaLin.Imms.Data.Import;
global using LordaLin.Imms.Data.Import.Handlers;
global using LordaLin.Imms.Data.Mappers;
global using LordaLin.Imms.Data.Migrations;
global using LordaLin.Imms.Data.Queries;
global using LordaLin.Imms.Data.Utility;
global using LordaLin.Imms.Management.DownloadManager;
global using LordaLin.Imms.Models.Extensions;
global using LordaLin.Imms.Models.QueryModels;
global using LordaLin.Imms.Models.Search;
global using LordaLin.Imms.Models.Validators;
global using LordaLin.Imms.Models.Validators.EqualityComparers;
global using LordaLin.Imms.Renderers;
global using LordaLin.Imms.Renderers.Extensions;
global using LordaLin.Imms.Renderers.RenderObjects;
global using LordaLin.Imms.Renderers.TweenSupport.Betwixt;
global using LordaLin.Imms.Utilities;
global using LordaLin.Imms.Utilities.AppRouter;
global using LordaLin.Imms.Utilities.CrashReporting;
global using LordaLin.Imms.Utilities.DataLoader;
global using LordaLin.Imms.Utilities.DataLoader.Progress;
global using LordaLin.Imms.Utilities.PdfGenerator;
global using LordaLin.Imms.Utilities.PdfGenerator.Components;
global using LordaLin.Imms.Utilities.PdfGenerator.Documents;
global using LordaLin.Imms.Utilities.PdfGenerator.Extensions;
global using LordaLin.Imms.Utilities.PdfGenerator.Layouts;
global using LordaLin.Imms.Utilities.RemoteDrawings;
global using LordaLin.Imms.Utilities.RemoteDrawings.AutodeskAcc;
global using LordaLin.Imms.Utilities.RemoteDrawings.SharePoint;
global using LordaLin.Imms.Protos;

global using Task = System.Threading.Tasks.Task;
global using Point = Microsoft.Maui.Graphics.Point;
global using Color = Microsoft.Maui.Graphics.Color;
global using PropertyChangingEventHandler = System.ComponentModel.PropertyChangingEventHandler;
global using PropertyChangingEventArgs = System.ComponentModel.PropertyChangingEventArgs;
global using NotNullAttribute = JetBrains.Annotations.NotNullAttribute;
global using ViewState = LordaLin.Imms.ViewModels.ViewState;

// The namespaces that the global usings above name, declared here so that the usings hold
// while the files of a namespace wait out of the build.
namespace LordaLin.Imms.Client { }
namespace LordaLin.Imms.Data { }
namespace LordaLin.Imms.Diagnostics { }
namespace LordaLin.Imms.Models { }
namespace LordaLin.Imms.Services { }
namespace LordaLin.Imms.ViewModels { }
namespace LordaLin.Imms.Views { }
namespace LordaLin.Imms { }
namespace LordaLin.Imms.Actions { }
namespace LordaLin.Imms.Actions.Helpers { }
namespace LordaLin.Imms.Actions.Network { }
namespace LordaLin.Imms.Actions.Queue { }
namespace LordaLin.Imms.Actions.Queue.SnapshotProcessors { }
namespace LordaLin.Imms.Actions.Search { }
namespace LordaLin.Imms.Actions.Search.Extensions { }
namespace LordaLin.Imms.Actions.Utility { }
namespace LordaLin.Imms.Bootstrap.Extensions { }
namespace LordaLin.Imms.Client.Extensions { }
namespace LordaLin.Imms.Client.Utilities { }
namespace LordaLin.Imms.CompiledModel { }
namespace LordaLin.Imms.Data.Entities { }
namespace LordaLin.Imms.Data.Entities.FTS { }
namespace LordaLin.Imms.Data.Extensions { }
namespace LordaLin.Imms.Data.Extensions.Permissions { }
namespace LordaLin.Imms.Data.Import { }
namespace LordaLin.Imms.Data.Import.Handlers { }
namespace LordaLin.Imms.Data.Mappers { }
namespace LordaLin.Imms.Data.Migrations { }
namespace LordaLin.Imms.Data.Queries { }
namespace LordaLin.Imms.Data.Utility { }
namespace LordaLin.Imms.Management.DownloadManager { }
namespace LordaLin.Imms.Models.Extensions { }
namespace LordaLin.Imms.Models.QueryModels { }
namespace LordaLin.Imms.Models.Search { }
namespace LordaLin.Imms.Models.Validators { }
namespace LordaLin.Imms.Models.Validators.EqualityComparers { }
namespace LordaLin.Imms.Renderers { }
namespace LordaLin.Imms.Renderers.Extensions { }
namespace LordaLin.Imms.Renderers.RenderObjects { }
namespace LordaLin.Imms.Renderers.TweenSupport.Betwixt { }
namespace LordaLin.Imms.Utilities { }
namespace LordaLin.Imms.Utilities.AppRouter { }
namespace LordaLin.Imms.Utilities.CrashReporting { }
namespace LordaLin.Imms.Utilities.DataLoader { }
namespace LordaLin.Imms.Utilities.DataLoader.Progress { }
namespace LordaLin.Imms.Utilities.PdfGenerator { }
namespace LordaLin.Imms.Utilities.PdfGenerator.Components { }
namespace LordaLin.Imms.Utilities.PdfGenerator.Documents { }
namespace LordaLin.Imms.Utilities.PdfGenerator.Extensions { }
namespace LordaLin.Imms.Utilities.PdfGenerator.Layouts { }
namespace LordaLin.Imms.Utilities.RemoteDrawings { }
namespace LordaLin.Imms.Utilities.RemoteDrawings.AutodeskAcc { }
namespace LordaLin.Imms.Utilities.RemoteDrawings.SharePoint { }
