/*
 * Shows up to three timed gift icons for a player. Each gift flies into a slot, the others shuffle
 * to make room, and a gift explodes when its time runs out. Callers queue gifts with QueueGift or
 * LoadPlayersGifts, and Update feeds the queue to AddGift one at a time. Between animations,
 * Update also retires at most one expired gift per frame through GiftExpired. The animating flag
 * acts as a lock: it is set before each add, expiry or hide and cleared from tween callbacks, so
 * Slots is only reshuffled when nothing else is moving it. Each Slots entry is either a gift or an
 * invisible placeholder that only marks a position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using SmartFoxClientAPI.Data;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

public class GiftsShowcase : MonoBehaviour {
	
	public GameObject GiftPrefab;
	public GameObject[] Slots;
	public GameObject InfoContainer;
	/// <summary>
	/// Raised in AddGift before the sprite arrives, so ShiftGifts sees a count that already
	/// includes the new gift.
	/// </summary>
	int numOfGifts = 0;
	bool animating = false;
	
	float animSpeed = 0.3f;

	/// <summary>
	/// Expiry per gift, keyed by the gift GameObject's instance ID, in milliseconds of the
	/// DateTime.Now clock.
	/// </summary>
	Dictionary<int, long> expirationTimes = new Dictionary<int, long>();

	List<GiftQueueItem> queue = new List<GiftQueueItem>();

	class GiftQueueItem {
		public int GiftID { get; set; }
		public Transform Transform { get; set; }
		public long Expiration { get; set; }
	}
	
	void Update () {
		// Store.IsLoaded is needed because AddGift may read the item's Duration from the store.
		if(!animating && queue.Count > 0 && Store.IsLoaded) {
			var queueItem = queue[0];
			animating = true;
			AddGift(queueItem.GiftID, queueItem.Transform, queueItem.Expiration);
			queue.Remove(queueItem);
		}


		if(!animating) {
			// Iterates over a copy because GiftExpired removes entries from expirationTimes.
			var expirationTimesCopy = expirationTimes.ToDictionary(
				s => s.Key,                  // key
				s => s.Value     // value
			);
			foreach(var pair in expirationTimesCopy) {
				if(pair.Value < DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond) {
					GameObject gift = null;
					int index = -1;
					for(int i = 0; i < Slots.Length; i++) {
						if(Slots[i].GetInstanceID() == pair.Key) {
							index = i;
							gift = Slots[i];
							break;
						}
					}
					if(gift != null) {
						GiftExpired(gift, index);
						// Only one expired gift is handled per pass; GiftExpired sets animating,
						// so the rest wait until its explosion finishes.
						break;
					}else {
						Debug.LogWarning("This shoudln't happen!!");
					}
				}
			}
		}
	}
	
	public void QueueGift(int giftId, Transform startPosition = null, long expiration = -1) {
		ShowContainer();
		queue.Add(new GiftQueueItem {
			GiftID = giftId,
			Transform = startPosition,
			Expiration = expiration
		});
	}
	
	void AddGift(int giftId, Transform startPosition = null, long expiration = -1) {
		
		if(expiration == -1) {
            // Duration is scaled by 1000 to match the millisecond clock, e.g. a Duration of 60
            // gives now plus 60000.
            expiration = ((DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond) + (Store.GetStoreItem(giftId).Duration * 1000));
        }

		ShowContainer();
		numOfGifts++;
		
		Vector2 giftSize = Slots[0].GetComponent<RectTransform>().sizeDelta;
		Singleton<ImageCacher>.Instance.LoadItemImage(giftId, ImageCacher.ImageType.StoreImage, delegate(Sprite giftSprite) {
			// Player has left the room
			if (this == null) {
				return;
			}
			var newGift = Instantiate(GiftPrefab);
			
		    expirationTimes.Add(newGift.GetInstanceID(), expiration);

			newGift.GetComponent<Image>().sprite = giftSprite;
			newGift.transform.SetParent(transform, false);
			newGift.GetComponent<RectTransform>().sizeDelta = giftSize;
			
			if (startPosition == null) {
				newGift.transform.localPosition = Slots[0].transform.localPosition;
				newGift.GetComponent<ParticleSystem>().Stop();
				ShiftGifts(newGift, false);
				StopAnimating();
			} else {
				// Starts at the source's world position and tweens in local space to the first
				// slot over 1 s, while a separate tween pulses the scale to 1.4 and back in two
				// 0.25 s steps. ShiftGifts runs only when the move ends.
				newGift.transform.position = startPosition.position;

				newGift.transform.DOLocalMove(Slots[0].transform.localPosition, 1.0f).SetEase(Ease.OutQuad).OnComplete(() => {
					newGift.GetComponent<ParticleSystem>().Stop();
					ShiftGifts(newGift);
				});

				newGift.transform.DOScale(new Vector3(1.4f, 1.4f, 1.0f), 0.25f).SetEase(Ease.InQuad).OnComplete(() => {
					newGift.transform.DOScale(new Vector3(1.0f, 1.0f, 1.0f), 0.25f).SetEase(Ease.InQuad);
				});
			}
		});
	}
	
	/// <summary>
	/// Rearranges Slots for a count that includes newGift, which already sits at Slots[0]'s
	/// position. One gift goes to the middle, two sit at the ends with a placeholder between them,
	/// and three fill every slot. A fourth pushes out the oldest gift in Slots[2]. In each case the
	/// displaced placeholder is moved to the spot the gift left, then destroyed or swapped so its
	/// entry still marks a free position.
	/// </summary>
	void ShiftGifts(GameObject newGift, bool animate = true) {
		if (numOfGifts == 1) {
			if (animate) {
				newGift.transform.DOLocalMove(Slots[1].transform.localPosition, animSpeed).SetEase(Ease.Linear).OnComplete(StopAnimating);
			} else {
				newGift.transform.localPosition = Slots[1].transform.localPosition;
			}

			Destroy(Slots[1]);
			Slots[1] = newGift;

		} else if (numOfGifts == 2) {
			// temp keeps the middle position so the Slots[2] placeholder can move there after the
			// slide; after the swap, Slots[1] is the middle placeholder and Slots[2] the older
			// gift.
			var temp = Slots[1].transform.localPosition;
			
			TweenCallback c = () => {
				StopAnimating();
				Slots[2].transform.localPosition = temp;
				SwapSlots(1, 2);
				Destroy(Slots[0]);
				Slots[0] = newGift;
				ArrangeHirarchy();
			};
			
			if (animate) {
				ShakySlide(Slots[1], Slots[2], c);
			} else {
				Slots[1].transform.localPosition = Slots[2].transform.localPosition;
				c();
			}
		} else if (numOfGifts == 3) {
			
			var temp = Slots[0].transform.localPosition;

			TweenCallback c = () => {
				StopAnimating();
				Slots[1].transform.localPosition = temp;
				SwapSlots(0, 1);
				Destroy(Slots[0]);
				Slots[0] = newGift;
				ArrangeHirarchy();
			};
			
			if (animate) {
				ShakySlide(Slots[0], Slots[1], c);
			} else {
				Slots[0].transform.localPosition = Slots[1].transform.localPosition;
				c();
			}
		} else if (numOfGifts == 4) {
			// The animate flag is ignored here. Each ShakySlide captures its positions when
			// called, so the array can be reshuffled right after.
			Explode(Slots[2], delegate {
				ShakySlide(Slots[0], Slots[1], null);
				ShakySlide(Slots[1], Slots[2], StopAnimating);
				expirationTimes.Remove(Slots[2].GetInstanceID());
				Destroy(Slots[2]);
				Slots[2] = Slots[1];
				Slots[1] = Slots[0];
				Slots[0] = newGift;
				numOfGifts = 3;
				ArrangeHirarchy();
			});
		}
	}

	/// <summary>
	/// Renames entries by index and reorders siblings so Slots[2] comes first and Slots[1] second,
	/// which draws both beneath later siblings such as Slots[0].
	/// </summary>
	void ArrangeHirarchy() {
		Slots[0].name = "Gift 1";
		Slots[1].name = "Gift 2";
		Slots[2].name = "Gift 3";
		Slots[1].transform.SetAsFirstSibling();
		Slots[2].transform.SetAsFirstSibling();
	}
	
	/// <summary>
	/// Explodes the gift and then destroys only its Image, so the object stays in Slots as a
	/// placeholder at its old position. The branches use numOfGifts from before the decrement at
	/// the end. With two gifts at indices 0 and 2, the survivor slides to the middle; with three,
	/// the survivors are slid to the two end positions.
	/// </summary>
	void GiftExpired(GameObject gift, int index) {

		expirationTimes.Remove(gift.GetInstanceID());

		animating = true;

		Explode(gift, delegate {
			Debug.Log("Item of index: " + index + " Has Expired");

			if (numOfGifts == 1) {
				// Player has no gifts
				animating = false;

				if(queue.Count == 0) {
					HideContainer();
				}
			}
			
			if (numOfGifts == 2) {
				// Two gifts, one or the other expired
				if (index == 0) {
					var temp = Slots[2].transform.localPosition;
					ShakySlide(Slots[2], Slots[1], delegate {
						StopAnimating();
						Slots[1].transform.localPosition = temp;
						SwapSlots(1, 2);
						ArrangeHirarchy();
					});
				}
				if (index == 2) {
					var temp = Slots[0].transform.localPosition;
					ShakySlide(Slots[0], Slots[1], delegate {
						StopAnimating();
						Slots[1].transform.localPosition = temp;
						SwapSlots(0, 1);
						ArrangeHirarchy();
					}, true);
				}
				if (index != 0 && index != 2) {
					Debug.LogError("Error in your logic u idiot!");
				}
			} else if (numOfGifts == 3) {
				// Three gifts, only one expired
				if (index == 0) {
					var temp = Slots[1].transform.localPosition;
					ShakySlide(Slots[1], Slots[0], delegate {
						StopAnimating();
						Slots[0].transform.localPosition = temp;
						SwapSlots(0, 1);
						ArrangeHirarchy();
					}, true);
				}
				if (index == 1) {
					// It was the middle gift
					animating = false;
				}
				if (index == 2) {
					var temp = Slots[1].transform.localPosition;
					ShakySlide(Slots[1], Slots[2], delegate {
						StopAnimating();
						Slots[2].transform.localPosition = temp;
						SwapSlots(1, 2);
						ArrangeHirarchy();
					});
				}
			}
			
			Destroy(gift.GetComponent<Image>());
			numOfGifts--;
		});
	}
	
	void SwapSlots(int s1, int s2) {
		GameObject swap = Slots[s2];
		Slots[s2] = Slots[s1];
		Slots[s1] = swap;
	}
	
	/// <summary>
	/// Reads the player's SmartFox user variable "g" as bracketed id and timestamp pairs. For
	/// example, "[[5,100],[7,200]]" loses its outer brackets, the regex yields "[5,100]" and
	/// "[7,200]", and each pair gives an id plus a timestamp that KUtil.TimeStampToDateTime turns
	/// into milliseconds. Only the last three entries are kept, and expired ones are skipped.
	/// </summary>
	public void LoadPlayersGifts(Player player) {

		queue.Clear();
		expirationTimes.Clear();

		User user = Singleton<SmartFox>.Instance.client.GetActiveRoom().GetUser(player.getIntId());

		if (user == null) {
			HideContainer();
			return;
		}

		object gifts = user.GetVariable("g");
		
		if (gifts != null) {
			var regex = @"\[(.*?)\]";
			var giftsString = gifts.ToString();
			
			giftsString = giftsString.Substring(1, giftsString.Length - 2);

			MatchCollection matches = Regex.Matches(giftsString, regex);
			int[] ids = new int[matches.Count];
			long[] expirations = new long[matches.Count];
			for (int i = 0; i < matches.Count; i++) {
				var match = matches[i].ToString();
				match = match.Substring(1, match.Length - 2);
				
				var idAndExpiration = match.Split(',');
				ids[i] = Int32.Parse(idAndExpiration[0]);
				expirations[i] = KUtil.TimeStampToDateTime(double.Parse(idAndExpiration[1])).Ticks / TimeSpan.TicksPerMillisecond;
			}

			// Cut the list to last 3 gifts, gifts in the user vars get jammed together
			numOfGifts = 0;
			if (ids.Length > 3) {
				
				ids = ids.Skip(ids.Length - 3).ToArray();
				expirations = expirations.Skip(expirations.Length - 3).ToArray();
			}
			
			for (int i = 0; i < ids.Length; i++) {
				// Check if gift has expired
				if(expirations[i] < (DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond)) {
					continue;
				}
				if (numOfGifts == Slots.Length) {
					break;
				}
				QueueGift(ids[i], null, expirations[i]);
			}

			if(numOfGifts > 0) {
				ShowContainer();
			}

		} else {
			HideContainer();
		}
	}
	
	void ShowContainer() {
		if(gameObject.activeInHierarchy) {
			return;
		}
		gameObject.SetActive(true);

		if(InfoContainer != null) {
			InfoContainer.transform.DOLocalMove(new Vector3(0.0f, -45.0f, 0.0f), 0.5f).SetEase(Ease.Linear);
		}
	}
	
	public void HideContainer() {
		if(InfoContainer != null) {
			// animating stays set during the 0.5 s slide, so Update starts no add or expiry before
			// the showcase goes inactive.
			animating = true;
			InfoContainer.transform.DOLocalMove(Vector3.zero, 0.5f).SetEase(Ease.Linear).OnComplete(() => {
				gameObject.SetActive(false);
				foreach(var s in Slots) {
					s.SetActive(false);
				}
				animating = false;
			});
		}else {
			gameObject.SetActive(false);
			foreach(var s in Slots) {
				s.SetActive(false);
			}
		}
	}
	
	void StopAnimating() {
		animating = false;
	}
	
	/// <summary>
	/// Wobbles obj toward target over 0.6 s: it pushes away by 10 + rnd, overshoots the target by
	/// 15 + rnd, then settles on it. rnd lies in [10, 35), so with rnd 20 the moves go to start +
	/// 30, then target - 35, then target. reverse flips both offsets.
	/// </summary>
	void ShakySlide(GameObject obj, GameObject target, TweenCallback callback, bool reverse = false) {
		var currentLocation = obj.transform.localPosition;
		var targetLocation = target.transform.localPosition;
		float rnd = UnityEngine.Random.value * 25 + 10;
		 
		float right = !reverse ? 10 + rnd : -(10 + rnd);
		float left = !reverse ? -(15 + rnd) : 15 + rnd;
		
		obj.transform.DOLocalMove(new Vector3(currentLocation.x + right, currentLocation.y, currentLocation.z), 0.2f).SetEase(Ease.InQuad).OnComplete(() => {
			obj.transform.DOLocalMove(new Vector3(targetLocation.x + left, targetLocation.y, targetLocation.z), 0.3f).SetEase(Ease.OutQuad).OnComplete(() => {
				obj.transform.DOLocalMove(targetLocation, 0.1f).SetEase(Ease.InQuad).OnComplete(callback);
			});
		});
		
	}
	
	/// <summary>
	/// Plays the particles and pulses the scale through 1.3, 0.8 and 1.3 in 0.15 s steps, leaving
	/// the object at 1.3. It then calls callback directly, so callback must not be null.
	/// </summary>
	void Explode(GameObject obj, TweenCallback callback) {
		
		var ps = obj.GetComponent<ParticleSystem>();
		ps.Play();
		
		obj.transform.DOScale(new Vector3(1.3f, 1.3f, 1.0f), 0.15f).SetEase(Ease.InQuad).OnComplete(() => {
			obj.transform.DOScale(new Vector3(0.8f, 0.8f, 1.0f), 0.15f).SetEase(Ease.InQuad).OnComplete(() => {
				obj.transform.DOScale(new Vector3(1.3f, 1.3f, 1.0f), 0.15f).SetEase(Ease.InQuad).OnComplete(() => {
					ps.Stop();
					callback();
				});
			});
		});
	}
	
}
