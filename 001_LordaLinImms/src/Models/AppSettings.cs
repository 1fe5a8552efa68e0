/*
 * Exposes two optional string settings stored in the injected setting store, each keyed by its
 * property name and read as null when unset.
 */
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Models {
    public sealed class AppSettings : Settings {
                        
        public AppSettings(ISettingStore store) : base(store) {}

        public string ClientCertificateAlias { get => this.Store.Get<string>(nameof(this.ClientCertificateAlias), null); set => this.Store.Set<string>(nameof(this.ClientCertificateAlias), value); }
        
        public string BarcodeScannerDeviceId { get => this.Store.Get<string>(nameof(this.BarcodeScannerDeviceId), null); set => this.Store.Set<string>(nameof(this.BarcodeScannerDeviceId), value); }                                               
    }
}
