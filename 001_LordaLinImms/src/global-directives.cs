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

global using CommunityToolkit.Maui;
global using CommunityToolkit.Maui.Storage;

global using CsvHelper;
global using CsvHelper.Configuration.Attributes;

global using DynamicData;
global using DynamicData.Binding;

global using FluentValidation;

global using Microsoft.Data.Sqlite;
global using Microsoft.EntityFrameworkCore;
global using Microsoft.EntityFrameworkCore.ChangeTracking;
global using Microsoft.EntityFrameworkCore.Query;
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

global using LordaLin.Imms.Abstract;
global using LordaLin.Imms.Attributes;
global using LordaLin.Imms.Clients;
global using LordaLin.Imms.Data;
global using LordaLin.Imms.Database;
global using LordaLin.Imms.Database.Pdf.ColorPalette;
global using LordaLin.Imms.Device;
global using LordaLin.Imms.Device.Logging;
global using LordaLin.Imms.Diagnostics;
global using LordaLin.Imms.Exceptions;
global using LordaLin.Imms.Messages;
global using LordaLin.Imms.Messages.Attributes;
global using LordaLin.Imms.Models;
global using LordaLin.Imms.Models.ImageAnnotations;
global using LordaLin.Imms.Options;
global using LordaLin.Imms.Protos;
global using LordaLin.Imms.Registration;
global using LordaLin.Imms.Reports;
global using LordaLin.Imms.Repositories;
global using LordaLin.Imms.Services;
global using LordaLin.Imms.ServiceTasks;
global using LordaLin.Imms.Sound;
global using LordaLin.Imms.Stores;
global using LordaLin.Imms.Sync;
global using LordaLin.Imms.Sync.Abstract;
global using LordaLin.Imms.Sync.SyncMaps;
global using LordaLin.Imms.Sync.Messages;
global using LordaLin.Imms.Sync.Services;
global using LordaLin.Imms.ValueConverters;
global using LordaLin.Imms.ViewModels;
global using LordaLin.Imms.Views;
global using LordaLin.Imms.Web;
global using LordaLin.Razor;

global using static Microsoft.Extensions.Logging.LoggerMessage;
