using System;
using System.Xml.Serialization;
using System.IO;
using System.Xml;

namespace JaldeBex.Configuration
{
    /// <summary>
    /// Reads and writes Options as XML project files, turning XML and IO failures into
    /// ConfigurationException.
    /// </summary>
    public class OptionsSerialiser
    {
        /// <summary>
        /// Serialise the options to the given filename
        /// </summary>
        /// <param name="filename">The filename to save the options to</param>
        /// <param name="options">The options to be serialised</param>
        public static void Serialise(string filename, Options options)
        {
            try
            {
                // FileMode.Create overwrites an existing file.
                using (FileStream fs = new FileStream(filename, FileMode.Create))
                {
                    Serialise(fs, options);
                }
            }
            catch (IOException ex)
            {
                throw new ConfigurationException(string.Format("Error writing configuration file {0}", ex.Message), ex);
            }
        }

        /// <summary>
        /// Serialise the options to the given stream
        /// </summary>
        /// <param name="stream">The stream to store the options to</param>
        /// <param name="options">The options to be serialised</param>
        public static void Serialise(Stream stream, Options options)
        {
            try
            {
                // The XmlSerializer is rebuilt on every call.
                XmlSerializer serialiser = new XmlSerializer(typeof(Options));

                serialiser.Serialize(stream, options);
            }
            catch (XmlException ex)
            {
                throw new ConfigurationException(string.Format("Error writing configuration file {0}", ex.Message), ex);
            }
        }

        /// <summary>
        /// Deserialise from the given filename
        /// </summary>
        /// <param name="filename">The filename of the file to deserialise from</param>
        /// <returns>The Options object created from deserialising the file</returns>
        public static Options Deserialise(string filename)
        {
            try
            {
                // A file open failure, or malformed content, becomes a ConfigurationException.
                using (FileStream fs = new FileStream(filename, FileMode.Open))
                {
                    return Deserialise(fs);
                }
            }
            catch (IOException ex)
            {
                throw new ConfigurationException(string.Format("Error reading configuration file {0}", ex.Message), ex);
            }
        }

        public static Options Deserialise(Stream stream)
        {
            try
            {
                XmlSerializer serialiser = new XmlSerializer(typeof(Options));

                // Returns null if the root element does not deserialise to Options.
                return serialiser.Deserialize(stream) as Options;
            }
            catch (XmlException ex)
            {
                throw new ConfigurationException(string.Format("Error reading configuration file {0}", ex.Message), ex);
            }
            catch (InvalidOperationException ex)
            {
                // XmlSerializer wraps the XmlException of malformed content.
                throw new ConfigurationException(string.Format("Error reading configuration file {0}", ex.Message), ex);
            }
        }
    }
}
