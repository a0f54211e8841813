/*
 * Value carried by a request to swap in a new mandatory power-up asset.
 */
using Carbon.Core;
using Carbon.Simulation.Data;

namespace Carbon.Simulation {
	public struct MandatoryPowerUpAssetChangeRequest {
		public PowerUpActionAttributes MandatoryPowerUpDataAsset;
		public MandatoryPowerUpAssetChangeRequest (PowerUpActionAttributes newMandatoryPowerUp) {
			MandatoryPowerUpDataAsset = newMandatoryPowerUp; 
		}
	}
}
