// Aliases for the project's own types whose simple names clash with a type of an imported namespace.
global using Device = LordaLin.Imms.Data.Entities.Device;
global using Location = LordaLin.Imms.Data.Entities.Location;
global using IEavValue = LordaLin.Imms.Data.IEavValue;
global using TaskStatus = LordaLin.Imms.Client.TaskStatus;
global using EntityState = LordaLin.Imms.Data.Entities.EntityState;
global using Activity = LordaLin.Imms.Data.Entities.Activity;
global using BackgroundService = LordaLin.Imms.Services.BackgroundService;
// AppConstants.Analytics holds both the analytics property keys and the event names.
global using AnalyticsKeys = LordaLin.Imms.AppConstants.Analytics;
global using AnalyticsEvents = LordaLin.Imms.AppConstants.Analytics;
