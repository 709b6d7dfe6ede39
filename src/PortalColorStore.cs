/*
 * Keeps a portal's chosen color name in its ZDO under a key of its own, read with an empty
 * fallback. A new name is applied by writing it when this client owns the portal and then
 * refreshing the portal's SwirlRecolorer. Only names that ModConfig currently knows are stored;
 * anything else clears the value.
 */
using BepInEx;

namespace ColoredPortals
{
    /// <summary>
    /// Where a portal's color lives.
    ///
    /// <para>
    /// The color is stored on the portal's ZDO under its own key, separate from
    /// the tag.
    /// </para>
    /// </summary>
    internal static class PortalColorStore
    {
        /// <summary>
        /// The ZDO key. Namespaced, so it cannot collide with a key another mod
        /// writes to a portal.
        /// </summary>
        internal const string ColorKey = "coloredportals.color";

        internal const string RpcSetColor = "RPC_ColoredPortals_SetColor";

        /// <summary>
        /// Set by another mod on the portals it manages.
        /// </summary>
        private const string ForeignManagedKey = "vh_household_portal";

        internal static string Read(ZDO zdo)
        {
            // A null ZDO and a portal that was never colored both read as empty.
            return zdo == null ? string.Empty : zdo.GetString(ColorKey, string.Empty);
        }

        internal static bool IsManagedByOtherMod(ZDO zdo)
        {
            return zdo != null && zdo.GetBool(ForeignManagedKey, false);
        }

        /// <summary>
        /// Writes the color to the portal's ZDO when this client owns it, then
        /// refreshes the portal's swirl. An unknown color name is stored as empty.
        /// </summary>
        internal static void HandleSetColor(TeleportWorld portal, string colorName)
        {
            var view = portal.GetComponent<ZNetView>();
            if (view == null || !view.IsValid())
            {
                return;
            }

            var zdo = view.GetZDO();
            if (zdo == null)
            {
                return;
            }

            // Non-owners skip the write but still refresh the swirl below.
            if (view.IsOwner())
            {
                // IsKnownColor compares ordinally, so the name must already be lower case, as the
                // tag parser returns it.
                var value = ModConfig.IsKnownColor(colorName)
                    ? colorName
                    : string.Empty;

                zdo.Set(ColorKey, value);
            }

            var recolorer = portal.GetComponent<SwirlRecolorer>();
            if (recolorer != null)
            {
                recolorer.ForceRefresh();
            }
        }
    }
}
