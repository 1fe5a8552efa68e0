/*
 * Bundles an optional model and presentation with a flag that forces a refresh.
 */
using LordaLin.Imms.Models;

namespace LordaLin.Imms.Utilities;

internal readonly record struct DeviceTaskWrenchPublication(
	DeviceTaskDetailsModel?        Model,
	BteTaskDetailsPresentation?    Presentation,
	Boolean                        ForceRefresh);
