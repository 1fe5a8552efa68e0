using System.Linq;
using System.Reflection;

namespace LordaLin.Imms
{
	// The build-stamped half of AppConstants that the start-up banner logs.
	public static partial class AppConstants
	{
		/// <summary>
		/// The branch the build was made from, as the build stamps it (<c>dotnet build -p:Branch=NAME</c>);
		/// empty when it was not given.
		/// </summary>
		public static readonly string Branch = typeof(AppConstants).Assembly
			.GetCustomAttributes<AssemblyMetadataAttribute>()
			.FirstOrDefault(it => it.Key == nameof(Branch))?.Value ?? string.Empty;

		/// <summary>
		/// The commit the build was made from: the SDK appends it to the informational version
		/// ("version+commit") when the sources are in a git checkout; empty otherwise.
		/// </summary>
		public static readonly string Commit = typeof(AppConstants).Assembly
			.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion
			.Split('+').Skip(1).FirstOrDefault() ?? string.Empty;
	}
}
