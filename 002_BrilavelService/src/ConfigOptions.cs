/*
 * Declares the service's settings as public string fields grouped into nested Application, Update
 * and Client classes, each field tagged with a ConfigurationAnnotation that gives a config type, a
 * value, a display name and a description. The settings cover the directory of programs to launch,
 * a staging directory for downloaded replacements, the program itself, launch credentials, an
 * update URL, the wait between update cycles and client identification values.
 */
using System;
using EVVOVANTools.Annotations;

namespace BrilavelService
{
	[AnnotationClass("Brilavel Service", "Base Package")]
	public class ConfigOptions : EVVOVANTools.BaseConfigOptions
	{
		public ConfigOptions() { }

		/// <summary>
		/// Each nested class groups related fields; they are instance fields, so their values live
		/// in an instance of the nested class and not in ConfigOptions itself.
		/// </summary>
		[DomainAnnotation]
		public class Application
		{
			[ConfigurationAnnotation(ConfigurationAnnotation.ConfigType.file, "programs", "Version Directory", "The directory holding the programs to be launched.")]
			public string versionDirectory;
			[ConfigurationAnnotation(ConfigurationAnnotation.ConfigType.file, "programsTemp", "Version Temp Directory", "The directory holding the downloaded programs that will replace running programs.")]
			public string versionTempDirectory;
			[ConfigurationAnnotation(ConfigurationAnnotation.ConfigType.file, "program.exe", "Control Program", "The program which is to be launched.")]
			public string program;
			[ConfigurationAnnotation(ConfigurationAnnotation.ConfigType.file, "", "System Username", "System username to launch as.")]
			public string username;
			[ConfigurationAnnotation(ConfigurationAnnotation.ConfigType.file, "", "System Password", "System password authenticate username.")]
			public string password;
			[ConfigurationAnnotation(ConfigurationAnnotation.ConfigType.file_directory, "", "Update Url", "The url used to update.")]
			public string updateUrl;
		}

		[DomainAnnotation]
		public class Update
		{
			/// <summary>
			/// 3600000 milliseconds is 3600000 / 1000 = 3600 seconds, one hour between update
			/// cycles; the value is held in a string field, so it is stored as text.
			/// </summary>
			[ConfigurationAnnotation(ConfigurationAnnotation.ConfigType.number, 3600000, "Sleep Time", "The time to wait between update cycle attempts in milliseconds i.e. 1000 milliseconds in a second")]
			public string sleepInterval;
		}

		[DomainAnnotation]
		public class Client
		{
			[ConfigurationAnnotation(ConfigurationAnnotation.ConfigType.file, 3600000, "Client Type", "Client Type used for Update Procedures")]
			public string type;
			[ConfigurationAnnotation(ConfigurationAnnotation.ConfigType.file, 3600000, "Client Hash", "Client Hash used to Indentify this software")]
			public string clientHash;
		}
	}
}
