/*
 * Contract for loading a model file and running it, by session id.
 */
namespace VentityAPI
{
    public interface IVentitySingle
    {
        int LoadModel(int sessionID, string modelfilepath);
        int RunModel(int sessionID, string[] parameters);
    }
}
