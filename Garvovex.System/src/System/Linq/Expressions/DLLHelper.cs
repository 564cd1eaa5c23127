using System.Runtime.ExceptionServices;

namespace System.Linq.Expressions
{
    public enum MutableExpressionComparison
    {
        Compare,
        CompareType,
        CompareRuntimeType,
        Ignore
    }
}
namespace System.Threading
{
    /// <summary>
    /// Takes no arguments and returns nothing, so a callee can release the lock without knowing
    /// which lock or how it was taken.
    /// </summary>
    public delegate void ExitUpgradableLock();

    /// <param name="exitUpgradableLock">A delegate that you can invoke to release the upgradable read lock safely</param>
    public delegate void UpgradableCode(ExitUpgradableLock exitUpgradableLock);

    /// <param name="exitUpgradableLock">A delegate that you can invoke to release the upgradable read lock safely</param>
    public delegate T UpgradableCode<out T>(ExitUpgradableLock exitUpgradableLock);
}
