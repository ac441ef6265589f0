/*
 * Stand-in for the simulation engine's model document, which can't be had here. It reads the
 * model file but does not parse it, and PrepareModelForRun does nothing: there is no run engine.
 */
using System.IO;
using VE_RuntimeManager;

namespace VentityImpl
{
    public class ModelDocument
    {
        public ModelObject ModelObj { get; set; } = new ModelObject();

        /// <summary>
        /// A missing file throws; a file that holds no text gives null.
        /// </summary>
        public static ModelDocument LoadFromModelFile(string path, bool readOnly, bool quiet, object options, object progress)
        {
            string text = File.ReadAllText(path);
            if (text.Trim().Length == 0)
                return null;
            return new ModelDocument();
        }
    }

    public class ModelObject
    {
        public ModelChecker MyModelChecker { get; set; } = new ModelChecker();
    }
}

namespace VE_RuntimeManager
{
    public class ModelChecker
    {
        public void PrepareModelForRun()
        {
        }
    }
}
