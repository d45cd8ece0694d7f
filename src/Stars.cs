using UnityEngine;

public class Stars : MonoBehaviour
{
	public GameObject fakeStar;
	public int numInFakeField = 2000;
	public float fakeFieldRadius = 1000f;
	public string fakeFieldName = "FakeStars";  
	private HelperClasses.StarRules rules;	//this will control the number and kind of stars generated
	private GameObject starParent;	//just an accessible way to store and get the field data structure
	public GameObject realStar;
	private Transform[] transformField;
	private HelperClasses.StarField field;
	public GameObject guiCamera;
	private StarNames nameGen = new StarNames();
	public string realFieldName = "RealStars";
	private VectorGui lineControl;	//gets line objects from the camera
	private HelperClasses.Connection[] fakeConnections;	//used to give star scripts connections

	//---------------------------------------------------------
	void Start ()
	{
		lineControl = guiCamera.GetComponent<VectorGui>();
		//populate the background field
		MakeFakeField();
	}
	//---------------------------------------------------------
	//passed in from starmanager
	public void SetRules(HelperClasses.StarRules newRules)
	{
		rules = newRules;
	}
	//---------------------------------------------------------
	private void MakeFakeField()
	{
		GameObject fakeStarParent = new GameObject(fakeFieldName);
		for (int i = 0; i < numInFakeField; i++)
		{
			// Background stars are local only and never sent to other players.
			Vector3 fakeVector = Random.insideUnitSphere*fakeFieldRadius;
			Quaternion fakeRotationVector = Random.rotation;
			GameObject fakeStarRef = (GameObject)Instantiate(fakeStar, fakeVector, fakeRotationVector);
			fakeStarRef.transform.parent = fakeStarParent.transform;
		}
	}
	//---------------------------------------------------------
	public HelperClasses.StarField GenerateStarField()	//creat the real stars and put them in the local coordinate field
	{
		starParent = new GameObject (realFieldName);
		// Requires SetRules to have been called first; rules is otherwise null.
		transformField = new Transform[rules.numInField];
		//ok do the rpc call only once
		networkView.RPC("CreateNetField", RPCMode.Others, realFieldName, rules.numInField);
		for (int i = 0; i < rules.numInField; i++)
		{
			//these need to be the same on the server and the clients
			Vector3 pointVector = Random.insideUnitSphere*rules.fieldRadius;
			Quaternion rotation = Random.rotation;
			//SERVER
			//create the star object with its transform as parent
			GameObject starRef = (GameObject)Instantiate(realStar, pointVector, rotation);
			starRef.transform.parent = starParent.transform;
			transformField[i] = starRef.transform;

			//create the set of connections and apply them
			HelperClasses.Connection[] connectionsSet = new HelperClasses.Connection[rules.maxConnections];
			for (int j = 0; j < connectionsSet.Length; j++)
			{
				connectionsSet[j] = new HelperClasses.Connection();
			}

			starRef.GetComponent<StarScript> ().SetRules(rules);
			starRef.GetComponent<StarScript> ().SetVoidConnections (connectionsSet);
			starRef.GetComponent<StarScript> ().SetLineControl(lineControl);
			//CLIENT
			networkView.RPC("CreateNetStar", RPCMode.Others, starRef.networkView.viewID, pointVector, rotation, i);
		}
		//holds all objects and reference to parent (if needed)
		field = new HelperClasses.StarField (transformField);
		HelperClasses.ConnectionsInfo[] conInfo = new HelperClasses.ConnectionsInfo[transformField.Length];
		for (int i = 0; i < transformField.Length; i++)
		{
			//pass it the rules and field (it can pick its own index)
			//get the connections from the field
			//get an unused name
			string name = nameGen.GetUnusedName();
			// Names and connections are assigned only after every star exists, since a star may
			// link to any later index in the field.
			conInfo[i] = transformField[i].GetComponent<StarScript> ().addConnections(field, rules.maxConnections, i, rules.maxConnectionDistance, name);
		}
		//now finish the process
		for (int i = 0; i < transformField.Length; i++)
		{
			//create the proper array in the client scripts
			int[] connectionIndices = new int[conInfo[i].connections.Length];//will contain the indices of the connected stars
			// Each star's indices go out as a sequence: PrepFaking sizes the client buffer,
			// PopulateFake fills it slot by slot, and FakeConnections hands it over, so the three
			// calls must stay in this order per star.
			networkView.RPC ("PrepFaking", RPCMode.Others, connectionIndices.Length);
			for (int j = 0; j < connectionIndices.Length; j++)
			{
				// Connections are sent as field indices rather than objects, because clients
				// rebuild their own transforms in the same slots.
				connectionIndices[j] = conInfo[i].connections[j].GetTarget().GetComponent<StarScript>().GetIndex();
				//populate fake array with this data (do it one at a time, trying to keep order correct)
				//send the star index with the connection index
				networkView.RPC("PopulateFake", RPCMode.Others, j, connectionIndices[j]);
			}
			//now give it all the parameters it needs
			networkView.RPC("FakeConnections", RPCMode.Others, conInfo[i].index, conInfo[i].rating, conInfo[i].classnumber, conInfo[i].starName);
		}
		
		return field;	//send the reference down the pipeline
	}
	//---------------------------------------------------------
	[RPC]
	private void PrepFaking (int length)
	{
		if (length < 0)
		{
			return;
		}
		// One shared buffer per client; it is replaced for every star, so FakeConnections must
		// consume it before the next PrepFaking.
		fakeConnections = new HelperClasses.Connection[length];
	}
	//---------------------------------------------------------
	[RPC]
	private void PopulateFake(int conIndex, int starIndex)
	{
		// Out-of-range or early calls are dropped instead of throwing inside an RPC handler.
		if (fakeConnections == null || conIndex < 0 || conIndex >= fakeConnections.Length || !IsFieldIndex(starIndex))
		{
			return;
		}
		// The target transform must already exist here, so every CreateNetStar has to arrive
		// before the connection RPCs that point at it.
		fakeConnections[conIndex] = new HelperClasses.Connection (transformField[starIndex]);
	}
	//---------------------------------------------------------
	[RPC]
	private void FakeConnections(int index, float rating, int classification, string starName)
	{
		Debug.Log ("Making a fake set of connections for star number " + index);
		// A slot stays null if its CreateNetStar was rejected or has not arrived, so the star is
		// skipped.
		if (!IsFieldIndex(index) || transformField[index] == null)
		{
			return;
		}
		transformField[index].GetComponent<StarScript> ().FakeAddConnections(fakeConnections, rating, classification, index, starName);
	}
	//---------------------------------------------------------
	[RPC]
	private void CreateNetField (string name, int size)
	{
		if (size < 0)
		{
			return;
		}
		starParent = new GameObject (name);
		transformField = new Transform[size];
		Debug.Log("Making transform field of size " + size);
		// Clients build their StarField over the same array, so stars placed later are seen
		// through it.
		field = new HelperClasses.StarField (transformField);
	}
	//---------------------------------------------------------
	[RPC]
	private void CreateNetStar(NetworkViewID id, Vector3 location, Quaternion rotation, int index)
	{
		Debug.Log("Creating star number " + index);
		if (!IsFieldIndex(index))
		{
			return;
		}
		GameObject starRef = (GameObject)Instantiate(realStar, location, rotation);
		starRef.transform.parent = starParent.transform;
		transformField[index] = starRef.transform;
		// Reusing the host's view id ties this client copy to the host object for later network
		// traffic.
		starRef.networkView.viewID = id;
		starRef.GetComponent<StarScript> ().SetRules(rules);
		starRef.GetComponent<StarScript> ().SetLineControl(lineControl);
	}
	//---------------------------------------------------------
	private bool IsFieldIndex(int index)
	{
		// False until CreateNetField has allocated the array, so every handler below ignores calls
		// arriving before it.
		return transformField != null && index >= 0 && index < transformField.Length;
	}
	//---------------------------------------------------------
	//just send the reference to the field
	public HelperClasses.StarField RetrieveStars()
	{
		return field;
	}
	//---------------------------------------------------------
	void Update ()
	{
	}
}
