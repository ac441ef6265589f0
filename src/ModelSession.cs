/*
 * Per-session record: an id plus the model's name, directory and full path.
 */
namespace VentityAPI
{
    class ModelSession
    {
        public int ID { get; set; }
        public string ModelName { get; set; }
        public string ModelDir { get; set; }
        public string ModelFullPath { get; set; }
    }
}
