/*
 * Environment choice; Prod is 0, so an unset value means Prod.
 */
namespace Lorvevo.Services
{
    public enum LorvevoEnv
    {
        Prod,
        Dev,
        Test
    }
}
