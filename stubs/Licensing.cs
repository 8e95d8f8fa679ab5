// Stand-in for the host program's licence check: no licence can be had here, so every module is
// refused, as in an unlicensed installation.
namespace Activatar
{
    public enum lncModules { _2DModel, RebarsModel, _3DModel }
}

namespace Licensing
{
    public class LicenseController
    {
        public static readonly LicenseController LicCtrl = new LicenseController();

        public bool ModuleIsAvailable(Activatar.lncModules module)
        {
            return false;
        }
    }
}
