namespace PrivoLor { public class MiHandlers { public MiHandlers(MonitorUI m){} } }
