using EVVOVANTools.Annotations;

namespace ServiceRunner{
	/// <summary>
	/// This is a class that defines config options for a command line program allowing automatic running
	/// of the program via a standard command line. This will automatic
	/// generate help infomatic, version info, check for required options and generate errors if required
	/// options are missing
	/// </summary>
	//Note the Annotation used below to annotate the class, this is required as it will automatically
	//generate help information. The first parameter is the name of the program
	//The second is a description of it's purpose i.e. Converts fred to Wilma. Both of these will be
	//displayed at the top of the help.
	[AnnotationClass("Program Launcher", "Program that launches specific software based upon config.")]
	public class ConfigOptions:EVVOVANTools.BaseConfigOptions {
		//The class you define must extend EVVOVANTools.BaseConfigOptions
		//You have to define this domain class with this annotation below
		//Failing to do so will cause an error when the program is run
		[DomainAnnotation]
		public class Application {

			//These are called Config Options, an example one is given below.. there can be as many as you like
			//you can also delete them all if time passing execution is not required
			//When requesting these at the command line or in a config file use the name used in the string with an
			//c- in front. Type django myprog c-fred c-JumpHeight=5
			//The config options can be defined in a --configFile that can be passed to the program in .Ini format
			//See https://en.wikipedia.org/wiki/INI_file for format details
			//Use the --createConfigFile option to create a file with all the default values so you can then edit
			//to create your config file.
			[ConfigurationAnnotation(ConfigurationAnnotation.ConfigType.Int, 750, "Wait Time",
				"The time to wait between processing cycles in milliseconds i.e. 1000 milliseconds in a second")]
			public string sleepInterval;


			//Being multi valued this will pick up every value that the user entered
			[ConfigurationAnnotation(ConfigurationAnnotation.ConfigType.Pipe, "", true, "Program To Run #",
				"Program to be executed")]
			public string program;

		}
  }
}
