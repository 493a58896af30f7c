/*
 * Declares the program's settings as annotated nested classes, one per domain, so the EVVOVANTools
 * annotation layer can present and store them. Each field's ConfigurationAnnotation gives its
 * type, default, label and description. The nested class name and the field name are the section
 * and key that VQStoPCClass passes to Config.get, so renaming either one breaks that lookup.
 */
using System.IO;
using EVVOVANTools;
using FennoTro;
using EVVOVANTools.Annotations;
using EvviLia;

namespace VQStoPC
{
    [AnnotationClass("VQS to BrilaVel", "VQS Communication Package", true)]
    public class ConfigOptions : BaseConfigOptions
    {
        [DomainAnnotation]
        public class Application
        {
            [ConfigurationAnnotation(ConfigurationAnnotation.ConfigType.STRING, @"C:\VQS\", "Folder for VQS output files", "VQS output directory for BMS file output.")]
            public string pathToVQSfileOutputDirectory = null;
            [ConfigurationAnnotation(ConfigurationAnnotation.ConfigType.STRING, @"C:\VQS\Images\", "Folder for VQS Images", "VQS Image directory containing all the directories with images in them.")]
            public string pathToVQSImagesDirectory = null;
            [ConfigurationAnnotation(ConfigurationAnnotation.ConfigType.STRING, @"C:\Inetpub\wwwroot\webtrim\3rdParty\", "Webtrim 3rdParty Directory", "Webtrim 3rdParty Directory.")]
            public string pathToWebtrim3rdPartyDirectory = null;
            /// <summary>
            /// Annotated as INT with default 0, and VQStoPCClass reads it as an int. The quote
            /// number plus this value names the image subfolder, so an offset of 100 maps quote
            /// 1500 to folder 1600.
            /// </summary>
            [ConfigurationAnnotation(ConfigurationAnnotation.ConfigType.INT, 0, "Image Folder Number Offset", "The number offset used to work out the image directory quotenumber + magic number = image directory.")]
            public string magicVQSPictureOffset = null;
        }

        [DomainAnnotation]
        public class Brilavel
        {
            /// <summary>
            /// The OptionAnnotation entries list the choices offered for this URL; the first one
            /// matches the default.
            /// </summary>
            [ConfigurationAnnotation(ConfigurationAnnotation.ConfigType.URL, "https://www.brilavel.com.au/SoapServer/soapserver.php", "BrilaVel Server URL", "Holds the Url of the soap server.")]
            [OptionAnnotation("https://www.brilavel.com.au/SoapServer/soapserver.php")]
            [OptionAnnotation("http://server1.brilavel.com.au/SoapServer/soapserver.php")]
            [OptionAnnotation("http://sandbox1.brilavel.com.au/SoapServer/soapserver.php")]
            [OptionAnnotation("http://soap1.brilavel.com.au/SoapServer/soapserver.php")]
            public string soapUrl = null;
            [ConfigurationAnnotation(ConfigurationAnnotation.ConfigType.INT, 10, "Max Images", "Max Images to Upload to Brilavel.")]
            public int maxImages = 0;
            /// <summary>
            /// Typed PASSWORD with an empty default; VQStoPCClass sends this value with every data
            /// call and every image call.
            /// </summary>
            [ConfigurationAnnotation(ConfigurationAnnotation.ConfigType.PASSWORD, "", "Client Hash", "The client hashes to process.")]
            public string clientHash = null;
        }
    }
}
