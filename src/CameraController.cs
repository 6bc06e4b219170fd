/*
 * Keeps a camera framing two vehicles from the side. Each frame it centers on their padded
 * horizontal span and moves along z so the visible width matches that span, limited between
 * minSize and maxSize. It then shifts the camera up or down so the bottom edge stays between
 * minPoint and maxPoint. In inAdmin mode it only follows the first vehicle on x. The static self
 * reference lets other code read the last span and its limit.
 */
using UnityEngine;

public class CameraController : MonoBehaviour 
{
	public bool inAdmin;
	public VehicleBase vehicle;
	public VehicleBase vehicle2;
	public Transform boundL;
	public Transform boundR;
	public float paddingLeft;
	public float paddingRight;
	public float maxSize;
	public float minSize = 5.7f;
	public float size;
	public float startSize;
	public float startZ;
	public float minPoint;
	public float maxPoint;
	public static CameraController self;
	float distance;

	public static float MaxDistance
	{
		get
		{
			// This is the widest gap the vehicles themselves can have before the view hits
			// maxSize, because the two paddings take up the rest; it is 0 when no instance has
			// woken.
			return self ? self.maxSize - (self.paddingLeft + self.paddingRight) : 0f;
		}
	}

	public static float Distance
	{
		get
		{
			return self ? self.distance : 0f;
		}
	}

	void Awake()
	{
		self = this;
	}

	void Start()
	{
		startZ = transform.position.z;
		// This is the view width at depth -startZ, which is the plane z = 0 when the camera starts
		// at negative z; SetSize scales against this reference width.
		startSize = (Camera.main.ScreenToWorldPoint(new Vector3(Screen.width, 0f, -startZ)).x - Camera.main.ScreenToWorldPoint(new Vector3(0f, 0f, -startZ)).x);

		if (!inAdmin)
		{
			// The bounds sit at the edges of the maxSize view, moved inward by the paddings; in
			// both modes they are hidden right after.
			boundL.localPosition = new Vector3(-maxSize / 2f + paddingLeft, 0f, 0f);
			boundR.localPosition = new Vector3(maxSize / 2f - paddingRight, 0f, 0f);
		}

		boundL.gameObject.SetActive(false);
		boundR.gameObject.SetActive(false);
	}

	public void SetSize(float size, float xPos)
	{
		// With a perspective camera the visible width grows linearly with distance, so z = startZ
		// * k gives a width of size; e.g. startSize 10, startZ -10 and size 15 give k 1.5 and z
		// -15.
		float k = size / startSize;
		Vector3 pos = transform.position;
		pos.x = xPos;
		pos.z = Mathf.LerpUnclamped(0f, startZ, k);
		transform.position = pos;
	}

	void Update() 
	{
		if (inAdmin)
		{
			Vector3 pos = transform.position;
			pos.x = vehicle.transform.position.x;
			transform.position = pos;
		}
		else
		{
			float min = vehicle.transform.position.x < vehicle2.transform.position.x ? vehicle.transform.position.x : vehicle2.transform.position.x;
			float max = vehicle.transform.position.x > vehicle2.transform.position.x ? vehicle.transform.position.x : vehicle2.transform.position.x;
			float l = min - paddingLeft;
			float r = max + paddingRight;
			// On points along the x axis this distance is just r - l; e.g. vehicles at x 2 and 8
			// with paddings of 1 give l 1, r 9, distance 8 and center 5.
			distance = Mathf.Min(Vector3.Distance(l * Vector3.right, r * Vector3.right), maxSize);
			SetSize(Mathf.Max(distance, minSize), (r - l) / 2f + l);
		}

		// pos1 is the bottom-right screen corner projected onto z = 0, measured after SetSize has
		// moved the camera this frame.
		Vector3 pos1 = Camera.main.ScreenToWorldPoint(new Vector3(Screen.width, 0f, -transform.position.z));
		size =  (pos1.x - Camera.main.ScreenToWorldPoint(new Vector3(0f, 0f, -transform.position.z)).x);
		if (!inAdmin)
		{
			// The camera moves by exactly the overshoot, so the bottom edge lands on minPoint or
			// maxPoint.
			if (pos1.y < minPoint)
			{
				transform.position = new Vector3(transform.position.x, transform.position.y + (minPoint - pos1.y), transform.position.z);
			}
			else if (pos1.y > maxPoint)
			{
				transform.position = new Vector3(transform.position.x, transform.position.y - (pos1.y - maxPoint), transform.position.z);
			}
		}
	}
}
