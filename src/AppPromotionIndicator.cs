/*
 * Shows or hides an animated promo image for an app-wall ad. The image appears only when the
 * client version allows it and the best ad provider manages to cache an app-wall ad. Awake turns
 * off the animator and calls display, which sets cache-success and cache-failure callbacks on that
 * provider and then asks it to cache. Those callbacks set _enabled and call appear or hide. Update
 * plays the "appear" animation while the image is shown and enabled, and it reruns display when
 * the static changed flag is set.
 */
using UnityEngine;
using UnityEngine.UI;

public class AppPromotionIndicator : MonoBehaviour {

	private Animator anim;
    
    private static AdManager.AdCallback _rewardCallback;
    private bool _isHidden = true;
    private bool _enabled = true;
    
    /// <summary>
    /// This flag is shared by every instance. The first instance whose Update sees it true reruns
    /// display and clears it, so other instances may miss that change.
    /// </summary>
    public static bool changed = false;

	// Use this for initialization
	void Awake () {
		anim = this.gameObject.GetComponent<Animator>();
		// The animator stays off until Update finds the indicator shown and enabled.
		anim.enabled = false;

        this.display();
	}
	
	// Update is called once per frame
	void Update () {
        if (!_isHidden && _enabled)
        {
            anim.enabled = true;
            anim.Play("appear");
        }
		
		if (changed) {
			this.display();
			changed = false;
		}
	}
    
    private bool isAllowed(){
        return GameManager.isVersionGreaterOrEqual(GameManager.ClientVersion.IncentivizedPlus);
    }
    
    public void display() {
		// On a disallowed version the provider is never asked to cache anything.
		if (!this.isAllowed()) {
			_enabled = false;
			this.hide();
			return;
		}
		
        AdProvider provider = AdManager.getProvider(AdManager.Instance.findBestAdNetwork(AdProvider.AdType.AppWall));
        if (provider != null)
        {
            // These handlers are assigned with =, so each display call replaces the provider's
            // earlier handlers instead of adding new ones.
            provider.onDidCacheAd = (AdProvider.AdEvent evt) => {
                _enabled = true;
                this.appear();
            };
            
            provider.onDidFailToLoadAd = (AdProvider.AdEvent evt) => {
                _enabled = false;
				this.hide();
            };
            
            provider.cacheAd(AdProvider.AdType.AppWall, AdManager.AdLocations.HomeScreen);
        }
    }
    
	public void appear() {
		this.gameObject.SetActive(true);
		this.GetComponent<Image>().enabled = true;
		_isHidden = false;
	}
	
    public void hide() {
		// Only the Image is disabled and the GameObject stays active, so appear must both activate
		// the object and re-enable the image.
		this.GetComponent<Image>().enabled = false;
        _isHidden = true;
    }
    
    public void openMoreApps() {
        // This makes the indicator visible even when caching failed. _enabled is unchanged,
        // though, so the animation plays only if the last cache attempt succeeded.
        if (_isHidden) {
			this.appear();
		}

        this._openAppWall();
    }

    private void _openAppWall() {
        if (!isAllowed()){
            return;
        }

        AdManager.showAppWall(AdManager.AdLocations.HomeScreen, (bool success, bool userCanceled) => {
            
        }, true);
    }
}
