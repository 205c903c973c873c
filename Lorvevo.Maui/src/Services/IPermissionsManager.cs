/*
 * Contract for checking full or partial media access and asking for it.
 */
using System.Threading.Tasks;

namespace Lorvevo.Services
{
    public interface IPermissionsManager
    {
        bool HasMediaPermission();

        bool HasPartialMediaPermission();

        Task<bool> RequestMediaPermission();
    }
}
