/*
 * Builds a vehicle part into a tree of slots. Construct places the part on its slot and copies
 * base attributes into currentAttributes. It then constructs each child slot, and load completion
 * climbs back up through OnChildrenLoaded until the root reports to the vehicle. Direction,
 * attribute sums, removal and destruction all recurse down the slots list. Use is gated by a
 * cooldown measured from lastUseTime, and incoming damage is reduced by armour before it goes to
 * the vehicle. On other clients' copies of a player vehicle, the part listens for network events
 * so slider values and floating damage numbers are replayed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Additional : MonoBehaviour
{
	[HideInInspector]
	public ExtraDamageParts extraDamageParts = new ExtraDamageParts();

	public VehicleOrientation initialDirection;

	public BodySlot.Size size;

	[HideInInspector]
	public Transform healthHolder;

	[HideInInspector]
	public bool healthHolderAsOffset;

	[HideInInspector]
	public Vector3 healthHolderOffset;

	public bool controllable;

	public bool kinematicRigidbody;

	public bool immortal;

	public bool updateChildrenPosition;

	public bool updateChildrenRotation;

	public bool horizontal;
	public bool placedOnlyForward;
	public bool notPlacedForward;

	public GameObject[] horizontalDetails;
	public GameObject[] onMechDetails;

	[HideInInspector]
	public VehicleAttributes attributes = new VehicleAttributes();

	[Header("UI")]
	public ControllerIcon icon;

	public bool sliderRotationEnabled;

	public bool replicateSliderValue;

	[HideInInspector]
	public int sortingOrder;

	[HideInInspector]
	public VehicleOrientation direction;

	[HideInInspector]
	public VehicleBase vehicle;

	[HideInInspector]
	public BodySlot slot;

	[HideInInspector]
	public bool temporal;

	[HideInInspector]
	public bool hightlighted;

	[HideInInspector]
	public float extraReloadTime;

	public Action<Additional> OnDamage;

	public Action<Additional> OnDeath;

	private SpriteRenderer[] renderers;

	/// <summary>
	/// Angle before the Rotation setter adds the flip and slot offsets.
	/// </summary>
	private float rotation;

	[HideInInspector]
	public bool constructed;

	[NonSerialized]
	public int detailsInLoad;

	/// <summary>
	/// Zero means never used, which GetReloadingTime treats as ready.
	/// </summary>
	protected float lastUseTime;

	protected float sliderValue;

	[Tooltip("Не редактируйте без необходимости!")]
	public List<BodySlot> slots = new List<BodySlot>();

	[NonSerialized]
	public bool isAlive = true;

	[HideInInspector]
	public VehicleAttributes currentAttributes = new VehicleAttributes();

	public float Rotation
	{
		get
		{
			return rotation;
		}
		set
		{
			// Slot must be set when horizontal is true, since it is read here. Example: rotation
			// 10, flipped, horizontalRotation 90 gives 280.
			rotation = value;
			if (horizontal && slot.rotateHorizontal)
			{
				transform.rotation = Quaternion.Euler(0f, 0f, rotation + ((direction != initialDirection) ? 180 : 0) + slot.horizontalRotation);
			}
			else
			{
				transform.rotation = Quaternion.Euler(0f, 0f, rotation);
			}
		}
	}

	public bool isFlipped
	{
		get
		{
			return direction != initialDirection;
		}
	}

	public bool needReplicate
	{
		get
		{
			// True for parts on a player vehicle outside test mode.
			return vehicle.vPlayer && !MatchController.testMode;
		}
	}

	public bool isLocal
	{
		get
		{
			return vehicle.vPlayer && vehicle.vPlayer.player != null && vehicle.vPlayer.player.IsLocal;
		}
	}

	public bool isControlledByBot
	{
		get
		{
			return !isLocal && MatchController.testMode;
		}
	}

	protected float time
	{
		get
		{
			// Level-relative clock shared by Use and GetReloadingTime.
			return Time.timeSinceLevelLoad;
		}
	}

	public virtual void Init()
	{
		GetComponent<SpriteRenderer>().sortingLayerID = SortingLayer.NameToID("Center");
		GetComponent<SpriteRenderer>().sortingOrder = sortingOrder;
	}

	public virtual void SetSortingOrders()
	{
		if (vehicle)
		{
			foreach (SpriteRenderer spriteRenderer in GetRenderers())
			{
				// partsCount is bumped before this runs, so later parts draw above earlier ones;
				// with partsCount 3 every renderer rises by 30.
				spriteRenderer.sortingOrder += vehicle.partsCount * 10;
			}
		}
	}

	public virtual void Construct(VehicleBase vehicle, BodySlot slot = null)
	{
		constructed = true;
		this.vehicle = vehicle;
		this.slot = slot;
		string prefix = string.Empty;
		ReplaceShaders();
		if (healthHolder)
		{
			healthHolderOffset = healthHolder.localPosition;
		}
		// Only parts on a slot are moved; a root part stays where it is.
		if (slot)
		{
			if (vehicle.vPreview)
			{
				transform.position = new Vector3(slot.transform.position.x, slot.transform.position.y, slot.transform.position.z);
			}
			else
			{
				transform.position = slot.transform.position;
			}
			Rotation = slot.transform.rotation.eulerAngles.z;
			// Passed to every child slot's Construct; a root part passes an empty string.
			prefix = slot.MakePrefix();
			// horizontalDetails show only on a horizontally rotating body slot; onMechDetails show
			// in every other case.
			bool onHorizontalSlot = slot.owner is BodyBase && slot.rotateHorizontal;
			foreach (GameObject detail in horizontalDetails)
			{
				if (detail)
				{
					detail.SetActive(onHorizontalSlot);
				}
			}
			foreach (GameObject detail in onMechDetails)
			{
				if (detail)
				{
					detail.SetActive(!onHorizontalSlot);
				}
			}
		}
		vehicle.partsCount++;
		SetSortingOrders();
		currentAttributes = new VehicleAttributes(attributes);
		// A leaf takes detailsInLoad from 0 to -1, which passes the >0 check, so completion runs
		// at once.
		if (slots.Count == 0)
		{
			OnChildrenLoaded(null);
		}
		else
		{
			// Set before any child constructs, because a child may report back before this loop
			// ends.
			detailsInLoad = slots.Count;
			foreach (BodySlot childSlot in slots)
			{
				childSlot.owner = this;
				childSlot.Construct(vehicle, prefix);
			}
		}
		SetControlElements();
		// Only other clients' copies listen; the owner sends instead.
		if (needReplicate && !isLocal)
		{
			PhotonNetwork.OnEventCall += OnEvent;
		}
	}

	public virtual void SetControlElements()
	{
		if (!controllable)
		{
			return;
		}
		// Player vehicles register only on the owning client; admin vehicles register with
		// AdminController.
		if (vehicle.vPlayer && vehicle.vPlayer.player != null)
		{
			if (isLocal)
			{
				MatchController.RegisterWeapon(this);
			}
		}
		else if (vehicle.vAdmin)
		{
			AdminController.RegisterWeapon(this);
		}
	}

	protected virtual void OnEvent(byte eventcode, object content, int senderid)
	{
		object[] data = (object[])content;
		// Every subscribed part receives every event, so element 0 selects the target: a slot key,
		// or null for the body.
		if (!((data[0] == null && this is BodyBase) || (slot && (string)data[0] == slot.key)))
		{
			return;
		}
		switch (eventcode)
		{
		case 6:
			SetSliderValue((float)data[1]);
			break;
		case 4:
			// Replays the owner's damage number without raising it again.
			MakeFlyDamageRPC((Vector3)data[1], (float)data[2], (bool)data[3], (bool)data[4]);
			break;
		}
	}

	public virtual void OnChildrenLoaded(BodySlot childSlot)
	{
		// Only the last child continues: with 3 slots, calls 1 and 2 return and call 3 proceeds.
		detailsInLoad--;
		if (detailsInLoad > 0)
		{
			return;
		}
		if (vehicle.vPreview)
		{
			if (vehicle.vPreview.mainPreviewCar && !GetComponent<Rigidbody2D>())
			{
				gameObject.AddComponent<Rigidbody2D>().isKinematic = true;
			}
		}
		else
		{
			Utils.AddCollisionTranlaters(transform, this);
		}
		// Children are placed once everything below is loaded; completion then goes to the parent
		// slot's owner, or to the vehicle for the root.
		UpdateChildrenTransform();
		if (slot)
		{
			slot.owner.OnChildrenLoaded(slot);
		}
		else
		{
			vehicle.OnDetailsLoaded();
		}
	}

	public virtual void SetDirection(VehicleOrientation direction)
	{
		this.direction = direction;
		// Suspension parts keep their scale.
		if (!(this is SuspensionBase))
		{
			transform.localScale = Vector3.one;
		}
		foreach (BodySlot slot in slots)
		{
			if (slot.additional)
			{
				slot.additional.SetDirection(direction);
			}
		}
	}

	public virtual void CollectAttributes(VehicleAttributes outAttrs)
	{
		foreach (KeyValuePair<VehicleAttribute, float> attribute in attributes)
		{
			// Only commonAttributes are summed, and missing keys start at 0; a part with Armor 5
			// and a child with Armor 3 add 8.
			if (VehicleAttributes.commonAttributes.Contains(attribute.Key))
			{
				float value;
				outAttrs.TryGetValue(attribute.Key, out value);
				outAttrs[attribute.Key] = value + attribute.Value;
			}
		}
		foreach (BodySlot slot in slots)
		{
			if (slot.additional)
			{
				slot.additional.CollectAttributes(outAttrs);
			}
		}
	}

	public virtual ControllerIcon GetIcon()
	{
		return icon;
	}

	public virtual void Action()
	{
		// Use runs only while alive and after the cooldown has fully elapsed.
		if (isAlive && GetReloadingTime() == 0f)
		{
			Use();
		}
	}

	public virtual void Use()
	{
		lastUseTime = time;
	}

	public virtual void SetSliderValue(float value)
	{
		sliderValue = value;
		// While a send is pending, new values only overwrite sliderValue, so at most one event
		// goes out per 0.1 s and it carries the latest value.
		if (replicateSliderValue && isLocal && needReplicate && !IsInvoking("SendSliderValue"))
		{
			Invoke("SendSliderValue", 0.1f);
		}
	}

	private void SendSliderValue()
	{
		PhotonNetwork.RaiseEvent(6, new object[] { slot.key, sliderValue }, true, null);
	}

	public virtual string GetKey()
	{
		if (slot)
		{
			return slot.GetName();
		}
		// A part without a slot is keyed "0".
		return "0";
	}

	public virtual void ReplaceShaders()
	{
		foreach (SpriteRenderer spriteRenderer in GetRenderers())
		{
			spriteRenderer.sharedMaterial.shader = GameSettings.SpriteShader;
		}
	}

	public virtual SpriteRenderer[] GetRenderers()
	{
		// Unity's destroyed-object check returns an empty array, so loops in callers just do
		// nothing.
		if (!this)
		{
			return new SpriteRenderer[0];
		}
		// Refetched on every call, inactive children included.
		renderers = this.GetComponentsInChildrenAll<SpriteRenderer>(true);
		return renderers;
	}

	public virtual Additional FindPart(string slotKey)
	{
		// Depth-first: checks this slot, then each child subtree in slot order; returns the first
		// match or null.
		if (slot && slot.key == slotKey)
		{
			return this;
		}
		Additional additional = null;
		foreach (BodySlot slot in slots)
		{
			if (slot.additional)
			{
				additional = slot.additional.FindPart(slotKey);
				if (additional)
				{
					return additional;
				}
			}
		}
		return additional;
	}

	public virtual void HightLight(bool state = false)
	{
		// Turning the highlight on only sets the flag, and Update pulses the alpha; turning it off
		// restores full alpha.
		hightlighted = state;
		if (state)
		{
			return;
		}
		foreach (SpriteRenderer spriteRenderer in GetRenderers())
		{
			Color color = spriteRenderer.color;
			color.a = 1f;
			spriteRenderer.color = color;
		}
	}

	public virtual float GetArmor()
	{
		float value;
		// A missing Armor value reads as 0.
		currentAttributes.TryGetValue(VehicleAttribute.Armor, out value);
		return value;
	}

	public virtual float GetReloadingTime()
	{
		// Returns the fraction of cooldown left, from 1 down to 0. With a cooldown of 2 used 0.5 s
		// ago, the result is 1 - 0.25 = 0.75.
		float reloadTime = currentAttributes[VehicleAttribute.AttackSpeed] + extraReloadTime;
		if (lastUseTime == 0f || reloadTime < time - lastUseTime)
		{
			return 0f;
		}
		return 1f - (time - lastUseTime) / reloadTime;
	}

	public virtual float CalculateResistance(float damage, Collider2D collider)
	{
		float armor = GetArmor();
		// Armour 10 removes 0.6/1.6 = 37.5%, so 100 becomes 62.5, and a collider multiplier of 2
		// then gives 125. The reduction approaches 100% but never reaches it.
		damage -= damage * (0.06f * armor / (1f + 0.06f * armor));
		if (collider && extraDamageParts.ContainsKey(collider))
		{
			damage *= extraDamageParts[collider];
		}
		return damage;
	}

	public virtual void MakeFlyDamage(Vector3 position, float damage, bool isCritical, bool decreasedWithArmor)
	{
		// Other clients get event 4, and the sender shows its own number below.
		if (needReplicate)
		{
			PhotonNetwork.RaiseEvent(4, new object[]
			{
				slot ? slot.key : null,
				position,
				damage,
				isCritical,
				decreasedWithArmor
			}, true, null);
		}
		MakeFlyDamageRPC(position, damage, isCritical, decreasedWithArmor);
	}

	public virtual void MakeFlyDamageRPC(Vector3 position, float damage, bool isCritical, bool decreasedWithArmor)
	{
		FlyDamage flyDamage = Utils.Instantiate(GameSettings.FlyDamagePrefab, Gui.canvas.transform, false, true);
		flyDamage.Init(position, damage, isCritical, decreasedWithArmor);
	}

	public virtual float ApplyDamage(float damage, Collider2D collider = null)
	{
		damage = CalculateResistance(damage, collider);
		// Health is not changed here; the reduced damage goes to the vehicle with the slot key, or
		// null for the root.
		vehicle.ApplyDamage(damage, slot ? slot.key : null);
		return damage;
	}

	public virtual void ApplyDamageRPC(float damage)
	{
		float value;
		currentAttributes.TryGetValue(VehicleAttribute.Health, out value);
		// The stored health is clamped at 0, but death is tested on the unclamped value, and
		// OnDamage fires before Death.
		value -= damage;
		currentAttributes[VehicleAttribute.Health] = Mathf.Max(0f, value);
		if (OnDamage != null)
		{
			OnDamage(this);
		}
		if (value <= 0f)
		{
			Death();
		}
	}

	public virtual void Death()
	{
		// Stops listening before the vehicle handles the loss.
		PhotonNetwork.OnEventCall -= OnEvent;
		vehicle.DetailDestroyed(slot ? slot.key : null);
	}

	public virtual void DestroyedRPC()
	{
		// Children are marked dead depth-first, before this part's OnDeath fires.
		isAlive = false;
		foreach (BodySlot slot in slots)
		{
			if (slot.additional)
			{
				slot.additional.DestroyedRPC();
			}
		}
		if (OnDeath != null)
		{
			OnDeath(this);
		}
		if (slot)
		{
			slot.additional = null;
		}
		// Turns the part into loose debris: unparented, on its own layer, with solid colliders and
		// a spinning dynamic body, then hidden after 5 seconds.
		transform.parent = null;
		gameObject.SetLayer(LayerMask.NameToLayer("Destroyed Details"));
		foreach (Collider2D collider2D in transform.GetComponentsInChildrenAll<Collider2D>())
		{
			collider2D.isTrigger = false;
		}
		Rigidbody2D rigidbody2D = GetComponent<Rigidbody2D>();
		if (!rigidbody2D)
		{
			rigidbody2D = gameObject.AddComponent<Rigidbody2D>();
		}
		rigidbody2D.isKinematic = false;
		rigidbody2D.angularVelocity = 40f;
		Invoke("Deactivate", 5f);
	}

	private void Deactivate()
	{
		gameObject.SetActive(false);
	}

	public virtual bool CanUpdate()
	{
		// Skips parts that are not constructed and garage previews.
		if (!constructed)
		{
			return false;
		}
		if (vehicle.vPreview)
		{
			return false;
		}
		return true;
	}

	protected virtual void Update()
	{
		if (hightlighted)
		{
			foreach (SpriteRenderer spriteRenderer in GetRenderers())
			{
				Color opaque = spriteRenderer.color;
				Color faded = spriteRenderer.color;
				opaque.a = 1f;
				faded.a = GameSettings.DetailHightLightAlpha;
				// Alpha swings between 1 and DetailHightLightAlpha, following |sin| of time times
				// the speed.
				spriteRenderer.color = Color.Lerp(opaque, faded, Mathf.Abs(Mathf.Sin(Time.timeSinceLevelLoad * GameSettings.DetailHightLightSpeed)));
			}
		}
	}

	protected virtual void LateUpdate()
	{
		if (CanUpdate())
		{
			UpdateChildrenTransform();
		}
	}

	public virtual void UpdateChildrenTransform()
	{
		// Children follow their slot transforms each LateUpdate only when a flag is set.
		if (!updateChildrenPosition && !updateChildrenRotation)
		{
			return;
		}
		foreach (BodySlot slot in slots)
		{
			if (slot.additional)
			{
				if (updateChildrenPosition)
				{
					slot.additional.UpdatePositionFromSlot(slot.transform.position);
				}
				if (updateChildrenRotation)
				{
					slot.additional.UpdateRotationFromSlot(slot.transform.rotation.eulerAngles.z);
				}
			}
		}
	}

	public virtual void UpdatePositionFromSlot(Vector3 position)
	{
		transform.position = position;
	}

	public virtual void UpdateRotationFromSlot(float rotation)
	{
		Rotation = rotation;
	}

	public virtual Dictionary<string, string> GetListOfParams()
	{
		Dictionary<string, string> dictionary = new Dictionary<string, string>();
		foreach (KeyValuePair<VehicleAttribute, float> attribute in attributes)
		{
			// Weight and ReverseSpeedMultiplier are never listed, MoveSpeed and AttackSpeed only
			// when nonzero, and other attributes always.
			if (attribute.Key != VehicleAttribute.Weight && attribute.Key != VehicleAttribute.ReverseSpeedMultiplier && (attribute.Value != 0f || (attribute.Key != VehicleAttribute.MoveSpeed && attribute.Key != VehicleAttribute.AttackSpeed)))
			{
				dictionary.Add(attribute.Key.ToString(), attribute.Value.ToString());
			}
		}
		return dictionary;
	}

	public virtual void RemoveFromCar()
	{
		// Works only in the garage preview: removes children first, then clears the slot and body
		// references before destroying the part.
		if (!constructed || !vehicle.vPreview)
		{
			return;
		}
		foreach (BodySlot slot in slots)
		{
			if (slot.additional)
			{
				slot.additional.RemoveFromCar();
			}
		}
		if (slot)
		{
			slot.additional = null;
		}
		if (this is BodyBase)
		{
			vehicle.body = null;
		}
		Utils.ObjectDestroy(gameObject);
	}

	private void OnInputUpAsButton()
	{
		// In the main preview, while a detail is selected, clicking a highlighted part picks its
		// slot; otherwise the click toggles the active detail.
		if (!vehicle.vPreview || !vehicle.vPreview.mainPreviewCar)
		{
			return;
		}
		if (Hangar.selectedDetail)
		{
			if (hightlighted)
			{
				vehicle.vPreview.SelectSlot(this);
			}
		}
		else
		{
			Hangar.SetActiveDetail((Hangar.activeDetail == this) ? null : this);
		}
	}

	public virtual void OnEnterTrigger(Collider2D other)
	{
	}

	public virtual void OnEnterCollision(Collision2D collision)
	{
	}

	private void OnDestroy()
	{
		// Covers parts destroyed without Death; removing a handler that was never added has no
		// effect.
		PhotonNetwork.OnEventCall -= OnEvent;
	}
}
