/*
 * Declares the program's settings as nested domain classes whose fields carry annotations
 * describing each setting's kind, title and description. One domain holds the remote SOAP
 * endpoint, an image upload limit and the client hashes to process. The other holds a file path
 * and a hash to check that file against. The processor finds the client hash entries by domain
 * name and key prefix.
 */
using EVVOVANTools.Annotations;

namespace PCGeneric
{
    /*
     * Config option class object.
     */
    [AnnotationClass("Multiple Quote Package to Brilavel", "For all quote packages (PPG, AQ) using similar processes.", true)]
    public class ConfigOptions : EVVOVANTools.BaseConfigOptions
    {
        /// <summary>
        /// Service connection settings. The domain and field names must match what the program
        /// looks up, such as "Brilavel" and "clientHash".
        /// </summary>
        [DomainAnnotation]
        public class Brilavel
        {
            /// <summary>
            /// The second annotation argument is one of the four options listed below, while the
            /// field's own initialiser is null.
            /// </summary>
            [ConfigurationAnnotation(ConfigurationAnnotation.ConfigType.MULTIPLE_CHOICE, "https://www.brilavel.com.au/SoapServer/soapserver.php", "BrilaVel Server URL", "Holds the Url of the soap server.")]
            [OptionAnnotation("http://server1.brilavel.com.au/SoapServer/soapserver.php")]
            [OptionAnnotation("http://soap1.brilavel.com.au/SoapServer/soapserver.php")]
            [OptionAnnotation("https://www.brilavel.com.au/SoapServer/soapserver.php")]
            [OptionAnnotation("http://sandbox1.brilavel.com.au/SoapServer/soapserver.php")]
            public string soapUrl = null;

            /// <summary>
            /// The annotation carries 10 while the field initialiser is 0, so the value seen at run
            /// time depends on the loaded config.
            /// </summary>
            [ConfigurationAnnotation(ConfigurationAnnotation.ConfigType.INT_NUMERIC, 10, "Max Images", "Max Images to Upload to Brilavel.")]
            public int maxImages = 0;

            /// <summary>
            /// This is the only list-type setting here, with an extra true flag. The processor
            /// gathers every key in this domain starting with clientHash, one per client.
            /// </summary>
            [ConfigurationAnnotation(ConfigurationAnnotation.ConfigType.LIST_ARRAY, "", true, "Client Hash", "The client hashes to process.")]
            public string clientHash = null;
        }

        /// <summary>
        /// A second domain with two free-form values.
        /// </summary>
        [DomainAnnotation]
        public class QuotePlus
        {
            [ConfigurationAnnotation(ConfigurationAnnotation.ConfigType.USER_DEFINED_VALUE, "", "User.ddf Path", "The Path to user.ddf to be checked")]
            public string path = null;

            [ConfigurationAnnotation(ConfigurationAnnotation.ConfigType.USER_DEFINED_VALUE, "", "User.ddf Hash", "The hash of the user.ddf to be checked against")]
            public string hash = null;

        }
    }
}
