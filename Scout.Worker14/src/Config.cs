/*
 * Worker configuration type, used as the Config type argument of SingleProgram and Worker.
 */
namespace Scout.Worker14 {
    
    public class Config : global::Scout.Common14.WorkerConfig {
    }

}
