// Stand-in for DawnLib's purchase predicates and results, and its own config's Vanilla Compatibility.
using System.IO;
using BepInEx.Configuration;

namespace Dawn
{
    public interface ITerminalPurchasePredicate
    {
        TerminalPurchaseResult CanPurchase();
    }

    /// <summary>
    /// A moon's own predicate, whose result the host or another mod can change.
    /// </summary>
    public sealed class PlainPurchasePredicate : ITerminalPurchasePredicate
    {
        public TerminalPurchaseResult Result { get; set; } = TerminalPurchaseResult.Success();

        public TerminalPurchaseResult CanPurchase() => Result;
    }

    public abstract class TerminalPurchaseResult
    {
        public static TerminalPurchaseResult Success() => new SuccessPurchaseResult();

        public static HiddenPurchaseResult Hidden() => new();

        private sealed class SuccessPurchaseResult : TerminalPurchaseResult;

        public sealed class FailedPurchaseResult : TerminalPurchaseResult;

        /// <summary>
        /// Left off the catalogue; a failure also refuses the purchase, showing FailNode.
        /// </summary>
        public sealed class HiddenPurchaseResult : TerminalPurchaseResult
        {
            public bool IsFailure { get; private set; }
            public TerminalNode FailNode { get; private set; }

            public HiddenPurchaseResult SetFailure(bool isFailure)
            {
                IsFailure = isFailure;
                return this;
            }

            public HiddenPurchaseResult SetFailNode(TerminalNode failNode)
            {
                FailNode = failNode;
                return this;
            }
        }
    }
}

namespace Dawn.Internal
{
    public static class DawnConfig
    {
        public static ConfigEntry<bool> VanillaCompatibility { get; } =
            new ConfigFile(Path.Combine("BepInEx", "config", "com.github.teamxiaolan.dawnlib.cfg"))
                .Bind("General", "Vanilla Compatibility", false, "Whether the game's own catalogue lists every vanilla moon.");
    }
}
