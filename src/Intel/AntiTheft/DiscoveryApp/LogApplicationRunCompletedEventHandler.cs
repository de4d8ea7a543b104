using System.CodeDom.Compiler;

namespace Intel.AntiTheft.DiscoveryApp
{
    [GeneratedCode("wsdl", "2.0.50727.3038")]
    public delegate void LogApplicationRunCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
}
