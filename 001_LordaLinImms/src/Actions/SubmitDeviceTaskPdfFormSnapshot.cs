/*
 * Snapshot for submitting a device task's PDF form, describing the action by entity name and Id
 * and exposing the action's form data file, or null when any link is missing.
 */
using System.Collections.Immutable;
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Services;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Actions;

public sealed class SubmitDeviceTaskPdfFormSnapshot :
    DeviceTaskUpdateSnapshot<DeviceTaskSubmitPDFForm>,
    IHasActionWithWorkFormDataFile
{
    public override string Description =>
        $"Device Task Submit PDF Form: {Action?.Entity?.Name} with ID: {Action?.Entity?.Id}";

    public FileMetaData_DTO? WorkFormDataFile => Action?.FormData?.File;
}
