/*
 * Declares the settings class, whose constructor does no work.
 */
namespace DIOQueue.Properties {
    internal sealed partial class Settings {
        
        public Settings() {
        }
    }
}
