// Aliases for the core's entity types whose simple names clash with a type of an imported namespace.
global using Device = LordaLin.Imms.Data.Entities.Device;
global using Location = LordaLin.Imms.Data.Entities.Location;
