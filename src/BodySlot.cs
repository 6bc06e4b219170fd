/*
 * Decides which vehicle part may sit in a mount point, loads and instantiates that part, and walks
 * down through the attached part's own slots. Construct builds the slot's key from a prefix and
 * its index. It reads the part name from the admin hierarchy or from vehicle.data["h"], and hands
 * the loaded part to Contruct. When nothing ends up attached, the owner is told through
 * OnChildrenLoaded. Serialize, SetKinematic, FindCompatible, CheckForRequireds, HightLightAll and
 * RemoveTemporalParts recurse depth-first from additional into additional.slots. Construct must
 * run first, because GetName and Serialize read key and vehicle.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;
using System;

public class BodySlot : MonoBehaviour {
    public int order;
    public string index;

    /// <summary>
    /// Full path of the slot, built as prefix + index. With prefix "3-" and index "1" it is "3-1",
    /// and MakePrefix then gives children "3-1-". It is the lookup key for the admin hierarchy,
    /// vehicle.data["h"] and the serialized JSON.
    /// </summary>
    [HideInInspector] public string key;
    public bool required;
    public bool forward;
    [Range(-360, 360)] public float rotation;
    public bool rotateHorizontal;
    [Range(-360, 360)] public float horizontalRotation;
    /// <summary>
    /// Chooses the branch in CheckCompatibility. Dummy has no case there, and Construct skips
    /// loading for it.
    /// </summary>
    public Type type;

    /// <summary>
    /// Compared by numeric order: a part fits when its size is at most the slot's size, or when
    /// either side is Universal.
    /// </summary>
    public Size size;

    public enum Size {
        Universal = 0,
        Small = 1,
        Middle = 2,
        Big = 3,
        Mega = 4
    }

    public enum Type {
        Dummy = 0,
        Suspension = 1,
        Wheel = 2,
        Exhaust = 3,
        Driver = 4,
        Weapon = 5,
        Mechanism = 6,
        Shield = 7,
        Jumper = 8,
        Flag = 9,
        FlagPole = 10,
        Body = 11,
        Rocket = 12
    }
    /// <summary>
    /// Matched against suspension and wheel positions in CheckCompatibility, where Universal on
    /// either side matches anything.
    /// </summary>
    [SerializeField, HideInInspector]
    public PositionType position;

    public enum WeaponType {
        Universal = 0,
        Melee = 1,
        Ranged = 2
    }

    [HideInInspector, SerializeField]
    public WeaponType weaponType;

    /// <summary>
    /// The part mounted here, or null when the slot is empty.
    /// </summary>
    [SerializeField, HideInInspector]
    public Additional additional;
    /// <summary>
    /// The part that carries this slot. It receives OnChildrenLoaded when this slot finishes
    /// without attaching a part.
    /// </summary>
    [HideInInspector]
    public Additional owner;
    [HideInInspector, SerializeField]
    public float mechRotationMin;
    [HideInInspector, SerializeField]
    public float mechRotationMax;
    [HideInInspector]
    public VehicleBase vehicle;

    /// <summary>
    /// Outside play mode, an existing additional is ignored and the part is loaded again. A Dummy
    /// slot or the name "0" means empty, so only the owner is notified. Admin vehicles take the
    /// part straight from their hierarchy; others load it by name through BundlesManager with a
    /// callback.
    /// </summary>
    public void Construct(VehicleBase vehicle, string prefix = "") {
        this.vehicle = vehicle;
        key = prefix + index;
        if (additional == null || !Application.isPlaying) {
            if (type != Type.Dummy && GetName() != "0") {
                if (vehicle.vAdmin) {
                    Contruct(vehicle.vAdmin.heirarchy[key]);
                } else {
                    BundlesManager.Load(GetName(), (Additional Body) => Contruct(Body));
                }
            } else
                owner.OnChildrenLoaded(this);
        } else {
            owner.OnChildrenLoaded(this);
        }
    }

    void Contruct(Additional add) {
        // Unity's overloaded null check stops the method if this slot was destroyed before the
        // load callback ran.
        if (!this)
            return;
        if (CheckCompatibility(add)) {
            bool available = true;
                 // On the main preview car each mounted part uses one unit of hangar stock under
                 // its lab key. With a count of 1, the first slot takes it (count becomes 0) and a
                 // second slot with the same part stays empty.
                 if (vehicle.vPreview && vehicle.vPreview.mainPreviewCar) {
                    var pref = GetName();
                    var key = Laboratory.GetLabItemKey(pref);
                    if (String.IsNullOrEmpty(key) || Hangar.currentDetails[key].currentCount <= 0) {
                        available = false;
                    } else {
                        Hangar.currentDetails[key].currentCount -= 1;
                    }
                }
            if (available) {
                additional = Utils.Instantiate(add, vehicle.transform, true, true, false);
                if (additional) {
                    additional.Construct(vehicle, this);
                }
            }
        }

        // Covers an incompatible part, an unavailable part or a failed instantiate, so the owner
        // still gets OnChildrenLoaded for this slot.
        if (additional == null) {
            owner.OnChildrenLoaded(this);
        }
    }

    /// <summary>
    /// Writes a flat key-to-name map into one JsonData for the whole subtree. An empty slot writes
    /// "0", the marker Construct treats as empty.
    /// </summary>
    public void Serialize(JsonData data) {
        if (additional) {
            data[key] = GetName();
            foreach (var s in additional.slots) {
                s.Serialize(data);
            }
        } else {
            data[key] = "0";
        }
    }

    /// <summary>
    /// Any exception, such as a missing key or missing data, yields "0".
    /// </summary>
    public string GetName() {
        try {
            if (vehicle.vAdmin)
                return vehicle.vAdmin.heirarchy[key].transform.name;
            else
                return vehicle.data["h"][key].ToString();
        } catch {
            return "0";
        }
    }
    /// <summary>
    /// Устанавливает необходимость просчета для тела и всех дочерних 
    /// </summary>
    public void SetKinematic(bool isKinematic) {
        if (additional) {

            var rb = additional.GetComponent<Rigidbody2D>();
            if (rb) {
                // A part flagged kinematicRigidbody stays kinematic even when false is passed.
                // Children receive the original flag, not this combined value.
                rb.isKinematic = additional.kinematicRigidbody || isKinematic;
            }
            foreach (var s in additional.slots) {
                s.SetKinematic(isKinematic);
            }
        }
    }

    public string MakePrefix() {
        return key + "-";
    }

    /// <summary>
    /// Collects every matching slot in this subtree into list. The return value also counts entries
    /// the caller put in list beforehand. Null child slots are skipped.
    /// </summary>
    public bool FindCompatible(Additional part, ref List<BodySlot> list) {
        if (CheckCompatibility(part)) {
            list.Add(this);
        }
        if (additional)
            foreach (var s in additional.slots) {
            if(s)
                s.FindCompatible(part, ref list);
            }
        return list.Count > 0;
    }

    public bool CheckCompatibility(Additional part) {
        if (!part)
            return false;
        if (part.placedOnlyForward && !forward)
            return false;
        if (part.notPlacedForward && forward)
            return false;

		bool result = false;
		// Example: a Middle (2) part fits a Big (3) slot, but a Big part in a Middle slot fails
		// unless one of them is Universal.
		if (part.size <= size || part.size == Size.Universal || size == Size.Universal) {
			switch (type) {
				case Type.Driver:
					if (part is Driver)
						result = true;
					break;
				case Type.Exhaust:
					if (part is ExhaustBase)
						result = true;
					break;
				case Type.Weapon:
					if (part is Weapon) {
						if (weaponType == WeaponType.Universal)
							result = true;
						else if (weaponType == WeaponType.Melee && part is Melee)
							result = true;
						else if (weaponType == WeaponType.Ranged && part is Ranged)
							result = true;
						// On a mechanism owner this can set result to true even after the
						// weaponType filter above rejected the part.
						if (owner is MechanismBase) {
							if ((owner as MechanismBase).isPlatform || !(owner as MechanismBase).isControllable || (part as Weapon).attachableToMechanisms)
								result = true;

						}
					} else if (part is MechanismBase && !(owner is MechanismBase)) {
						result = true;
					} else if (part is Shield) {
						result = true;
					} else if (part is ExtraBase) {
						result = !(owner is MechanismBase) || !(owner as MechanismBase).isControllable ? (part as ExtraBase).placeableAsWeapon : false;
					}
					break;
				case Type.Mechanism:
					if (part is MechanismBase)
						result = true;
					break;
				case Type.Suspension:
					if (part is SuspensionBase)
						result = position == PositionType.Universal || (part as SuspensionBase).position == position || (part as SuspensionBase).position == PositionType.Universal;
					else if (part is WheelBase) {
						result = (part as WheelBase).attachableToBody;
					}
					break;
				case Type.Wheel:
					if (part is WheelBase)
						result = position == PositionType.Universal || (part as WheelBase).position == position || (part as WheelBase).position == PositionType.Universal;
					break;
				case Type.Jumper:
					if (part is Jumper)
						result = true;
					break;
				case Type.Shield:
					if (part is Shield)
						result = true;
					break;
				case Type.Flag:
					if (part is Flag)
						result = true;
					break;
				case Type.FlagPole:
					if (part is FlagPole)
						result = true;
					break;
				case Type.Rocket:
					if (part is Rocket)
						result = true;
					break;
			}
		}
		return result;
    }

    /// <summary>
    /// Returns false as soon as this slot or any descendant is required but empty.
    /// </summary>
    public bool CheckForRequireds() {
        if (required && !additional)
            return false;
        bool result = true;
        if (additional && additional.slots.Count > 0) {
            foreach (var s in additional.slots) {
                if (!s.CheckForRequireds()) {
                    result = false;
                    break;
                }
            }
        }

        return result;
    }

    /// <summary>
    /// With state true on an empty slot, a copy of part is instantiated as a temporal preview and
    /// highlighted. With state false, a temporal part is destroyed instead of being unhighlighted.
    /// </summary>
    public virtual void HightLight(bool state = false, Additional part = null) {
        if (state) {
            if (!additional && part) {
                additional = Utils.Instantiate(part, vehicle.transform, true, true, false);
                additional.temporal = true;
                additional.Construct(vehicle, this);
            }
            if (additional) {
                additional.HightLight(true);
            }

        } else {
            if (additional) {
                if (additional.temporal) {
                    additional.gameObject.ObjectDestroy();
                } else {
                    additional.HightLight(false);
                }
            }
        }
    }

    /// <summary>
    /// When turning off, temporal parts are destroyed and the slot is cleared, so their child slots
    /// are not visited.
    /// </summary>
    public virtual void HightLightAll(bool state = false) {
        if (additional) {
            if (!state && additional.temporal) {
                additional.gameObject.ObjectDestroy();
                additional = null;
            } else {
                additional.HightLight(state);
                foreach (var s in additional.slots)
                    s.HightLightAll(state);
            }
        }
    }

    /// <summary>
    /// Does not descend into the slots of a temporal part; it only destroys that part's game
    /// object.
    /// </summary>
    public virtual void RemoveTemporalParts() {
        if (additional) {
            if (additional.temporal) {
                additional.gameObject.ObjectDestroy();
            } else {
                foreach (var s in additional.slots) {
                    if (s)
                        s.RemoveTemporalParts();
                }
            }
        }
    }
}
