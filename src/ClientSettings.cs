/*
 * Names of the client's settings values. VariantLevel names the asset bundle variants (see
 * AssetBundleManager.BundleVariantLevel): Low is the lightest, Full the regular one the player's
 * own ship model needs (below it ships use their proxy models).
 */
public class VariantLevel {
	public const AssetBundleManager.BundleVariantLevel Low = AssetBundleManager.BundleVariantLevel.ld;
	public const AssetBundleManager.BundleVariantLevel Standard = AssetBundleManager.BundleVariantLevel.sd;
	public const AssetBundleManager.BundleVariantLevel Full = AssetBundleManager.BundleVariantLevel.hd;
	public const AssetBundleManager.BundleVariantLevel Extra = AssetBundleManager.BundleVariantLevel.xd;

	protected VariantLevel() {
	}
}

public static class BundleVariant {
	public class Level : VariantLevel {
	}
}

public static class ClientSettings {
	public class VariantLevel : global::VariantLevel {
	}
}
