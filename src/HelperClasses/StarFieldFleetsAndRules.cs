using UnityEngine;
using System.Collections.Generic;

namespace HelperClasses
{
    /// <summary>
    /// This holds all of the star objects in a neat little container.
    /// it also has a number of helper functions to help the gameEngine
    /// deal with information retreival, decision-making, and processing.
    /// </summary>
    public class StarField
    {
        private Transform[] stars; //This is the array of all of the stars generated for the game.

        //This function generates a new star field object, which is a collection of stars and helps to make a big, scary collection more readable.
        public StarField(Transform[] newStars)
        {
            // The array is kept as passed in. GetNClosestValid sorts a copy, so this order is left
            // alone.
            stars = newStars; //Set up the stars list in the starField.
        }

        //This function grabs the star at a given index and returns it's actual starScript for usage.
        public StarScript GetStarAtIndex(int i)
        {
            // A star's index is its position in this array, so indices depend on the order the
            // array was built in.
            return stars[i].GetComponent<StarScript>(); //This just returns the star at a given index, because our stars are numbered with their array indexes.
        }

        //This function just deselects all of the stars in the field.
        public void DeselectAll()
        {
            for (int i = 0; i < stars.Length; i++) //iterate through each star.
            {
                stars[i].GetComponent<StarScript>().TurnOff(); //Turn 'em off.
            }
        }

        public void Capture(int index, PlayerScript newOwner)
        {
            stars[index].GetComponent<StarScript>().Capture(newOwner);
        }

        public void CycleUpdate()
        {
            for (int i = 0; i < stars.Length; i++) //iterate through each star.
            {
                stars[i].GetComponent<StarScript>().StarUpdate(); //Run its updatecode.
            }
        }

        /// <summary>
        /// Draws every star at level 1 of 1 with no ally nodes.
        /// </summary>
        public void DrawColours()
        {
            for (int i = 0; i < stars.Length; i++) //iterate through each star.
            {
                stars[i].GetComponent<StarScript>().LightUp(1, 1, true, new Transform[0]); //Run its updatecode.
            }
        }

        /// <summary>
        /// Lights outward from the star one hop per layer. Layer i gets LightUp level depth - i, so
        /// with depth 3 the star gets 3, its neighbours 2 and theirs 1. Each LightUp call gets
        /// every earlier layer as allyNodes. A depth of 0 lights nothing.
        /// </summary>
        public void Select(int depth, int index, bool on)
        {
            Transform[] oldDepthNodes = { stars[index] };
            Transform[] allyNodes = new Transform[0];

            for (int i = 0; i < depth; i++)
            {
                Transform[] newDepthNodes = new Transform[0];
                for (int j = 0; j < oldDepthNodes.Length; j++)
                {
                    Transform[] lit = oldDepthNodes[j].GetComponent<StarScript>().LightUp(depth - i, depth, on, allyNodes);
                    // Stars lit by this node go in front of those lit by earlier nodes of the same
                    // layer.
                    Transform[] bothLit = new Transform[lit.Length + newDepthNodes.Length];

                    for (int k = 0; k < bothLit.Length; k++)
                    {
                        if (k < lit.Length)
                        {
                            bothLit[k] = lit[k];
                        }
                        else
                        {
                            bothLit[k] = newDepthNodes[k - lit.Length];
                        }
                    }
                    newDepthNodes = bothLit;
                }
                Transform[] newLit = new Transform[oldDepthNodes.Length + allyNodes.Length];
                for (int l = 0; l < newLit.Length; l++)
                {
                    if (l < oldDepthNodes.Length)
                    {
                        newLit[l] = oldDepthNodes[l];
                    }
                    else
                    {
                        newLit[l] = allyNodes[l - oldDepthNodes.Length];
                    }
                }
                allyNodes = newLit;

                oldDepthNodes = newDepthNodes;
            }
        }

        /// <summary>
        /// Returns the stars after the start, in travel order, ending at the target. A target more
        /// than depth - 1 hops away, or the start itself, gives an empty itinerary. Example: for a
        /// target two hops away DepthSearch returns 3, and the result is [neighbour, target].
        /// </summary>
        public FleetItinerary TraceRoute(int targetLocation, int index, int depth)
        {
            // The hop count plus one, so 0 can mean "not found" and the start itself gives 1.
            int targetValue = DepthSearch(stars[index], stars[targetLocation], depth); //find the true value of the search

            // Passing the start as both previous and current makes the first line run from the
            // start to itself, which is why index 0 is skipped below.
            Line[] Lines = RecursiveTrace(stars[index],stars[index], stars[targetLocation], targetValue);

            Transform[] dest = new Transform[0];

            if (Lines != null)
            {
                dest = new Transform[Lines.Length - 1];
                for (int i = 1; i < Lines.Length; i++)
                {
                    dest[i - 1] = Lines[i].end;
                }
            }

            return new FleetItinerary(dest);
        }

        /// <summary>
        /// Depth-first search whose budget is the DepthSearch value, so any path it accepts is no
        /// longer than the shortest one. Among equally short paths, the first in
        /// GetConnectedTransforms order wins. Returns the lines from the start to the target, or
        /// null.
        /// </summary>
        private Line[] RecursiveTrace(Transform previous, Transform current, Transform target, int depth)
        {
            // This runs before the target test, so a star reached with the budget used up is never
            // matched, and a budget of 0 fails at once.
            if (depth == 0) //already know the path is valid. if something goes wrong, return nothing.
            {
                return null;
            }

            if (current == target)
            {
                Line[] lines = { new Line(previous, current, Color.red, Color.red, 0.4f) };
                return lines;
            }

            Transform[] dests = current.GetComponent<StarScript>().GetConnectedTransforms();
            for (int i = 0; i < dests.Length; i++)
            {
                Line[] newLines = RecursiveTrace(current, dests[i], target, depth - 1);
                if (newLines != null)
                {
                    Line[] branchLines = new Line[newLines.Length + 1];
                    for (int j = 0; j < branchLines.Length; j++)
                    {
                        if (j == 0)
                        {
                            branchLines[j] = new Line(previous, current, Color.red, Color.red, 0.4f);
                        }
                        else
                        {
                            branchLines[j] = newLines[j-1];
                        }
                    }
                    return branchLines;
                }
            }
            return null;
        }

        /// <summary>
        /// Layer-by-layer search where layer i holds the stars i hops from core, so a hit in layer
        /// i returns i + 1 and 0 means not within depth - 1 hops. Nothing is marked as visited, so
        /// a star reachable several ways is listed once per way and the layers grow with each hop.
        /// </summary>
        private int DepthSearch(Transform core, Transform target, int depth)
        {
            Transform[] depthNodes = { core };

            for (int i = 0; i < depth; i++)
            {
                Transform[] newDepthNodes = new Transform[0];
                for (int j = 0; j < depthNodes.Length; j++)
                {
                    if (depthNodes[j] == target)
                    {
                        return i + 1;
                    }
                    Transform[] dests = depthNodes[j].GetComponent<StarScript>().GetConnectedTransforms();
                    Transform[] bothDests = new Transform[dests.Length + newDepthNodes.Length];
                    for (int k = 0; k < bothDests.Length; k++)
                    {
                        if (k < dests.Length)
                        {
                            bothDests[k] = dests[k];
                        }
                        else
                        {
                            bothDests[k] = newDepthNodes[k - dests.Length];
                        }
                    }
                    newDepthNodes = bothDests;
                }
                depthNodes = newDepthNodes;
            }
            return 0;
        }

        /// <summary>
        /// Up to n unreserved stars within maxDist of me, nearest first. Me must be in the field,
        /// since after the sort slot 0 is taken to be me and skipped. Fewer matches than n gives a
        /// shorter array with no null slots.
        /// </summary>
        public Transform[] GetNClosestValid(int n, Transform me, float maxDist)
        {
            Transform[] valid = new Transform[stars.Length];

            for (int i = 0; i < valid.Length; i++)
            {
                valid[i] = stars[i];
            }

            float[] dists = new float[valid.Length];

            for (int i = 0; i < valid.Length; i++)
            {
                dists[i] = (me.position - valid[i].position).magnitude;
            }

            // Sorts the stars using the distances as keys, keeping both arrays aligned so dists[i]
            // stays the distance of valid[i].
            System.Array.Sort(dists, valid);

            // Distance 0 should put me first, but another star at exactly the same position could
            // sort ahead of it. Slot 0 is skipped below either way.
            if (valid[0] != me)
            {
                Debug.LogError("OH SHI...... There's a star here that ISN'T ME");
            }

            Transform[] result = new Transform[n];
            int count = 0;

            for (int i = 1; i < valid.Length && count < n; i++)
            {
                if (!valid[i].GetComponent<StarScript>().GetReserved() && dists[i] <= maxDist)
                {
                    result[count] = valid[i];
                    count++;
                }
            }

            if (count != n)
            {
                Transform[] newResult = new Transform[count];
                for (int i = 0; i < newResult.Length; i++)
                {
                    newResult[i] = result[i];
                }
                return newResult;
            }

            return result;
        }
    }

    /// <summary>
    /// StarInfo is just a basic container that holds the GUI display data.
    /// Despite the fact that the class has a lot of variables, it's basically just
    /// a dumb container.
    /// </summary>
    public class StarInfo
    {
        public string[] textLines; //This holds all of the text for the GUI to display (may add additional functionality to make it a bit more interactive).

        private Fleet[] fleets = new Fleet[0]; //an array of fleets that are at the star.

        private string name; //the name (don't remember why i made this private, it's a dumb variable...)

        public PlanetClass planetClass;

        public int batteries; //The number of batteries at the star.
        public int acellerators; //The number of accelerators at the star.
        public int hives; //The number of hives at the star.
        public int spires; //The number of spires at the star.
        public float storedBiomass; //The amount of biomass that the star possesses which can be given to a nearby star.
        public float totalBiomass; //The total amount of possible stored biomass.
        public float income; //The amount of biomass flowing in this cycle.
        public float upkeep; //The amount of biomass flowing out this cycle.
        public bool terraforming; //is the star being terraformed?
        public float howTerraformed; //how much has it been terraformed?

        public StarScript owner; //who owns the star?
        public float hiveDudes; //how many dudes are in hives at the star?
        public float spireDudes; //how many dudes are in spires at the star?
        public float hiveGrowth; //the growth rate of the hives.
        public float spireGrowth; //the growth rate of the spires.
        public float popCap; //the cumulative max population of all hives and spires at the star.
        public bool underAttack; //is a combat being conducted at the star?

        public AudioClip openSound;

        //This function creates a gui info data container based off of an array of input strings.
        public StarInfo(string[] lines)
        {
            // lines needs at least one entry, the first being the name. The whole array, name
            // included, is also kept as textLines.
            name = lines[0]; //the first line is just the name, so store that...
            textLines = lines; //but also store the text lines.
        }

        /// <summary>
        /// Keeps the fleets owned by army, in their original order. The first pass fills an array
        /// as long as all fleets; the second trims it to the count.
        /// </summary>
        public Fleet[] GetFriendlyFleets(PlayerScript army)
        {
            Fleet[] tempFleets = new Fleet[fleets.Length]; //First set up a dimension that's maximum possible

            int count = 0; //variable to keep track of how many friends there are
            for (int i = 0; i < fleets.Length; i++) //iterate through the fleets
            {
                if (fleets[i].GetOwner() == army) //if the fleet is owned
                {
                    tempFleets[count] = fleets[i]; //add that fleet to the list and increment the count
                    count++;
                }
            }

            Fleet[] finalFleets = new Fleet[count]; //and then set up a fleet array to give back with the right dimensions
            for (int i = 0; i < finalFleets.Length; i++)
            {
                finalFleets[i] = tempFleets[i]; //set all of the values
            }
            return finalFleets; //return it
        }

        /// <summary>
        /// Returns the stored array itself, so changes made to it show up in this StarInfo.
        /// </summary>
        public Fleet[] GetFleets()
        {
            return fleets;
        }

        public void SetFleets(Fleet[] newfleets)
        {
            fleets = newfleets;
        }

        /// <summary>
        /// Mathf.RoundToInt rounds halves to even, so 3 batteries with 12.5 stored of 40 gives ": 3
        /// (12 / 40)".
        /// </summary>
        public string BiomassLine()
        {
            return ": " + batteries + " (" + Mathf.RoundToInt(storedBiomass) + " / " + Mathf.RoundToInt(totalBiomass) + ")";
        }

        public string IncomeLine()
        {
            return ": " + acellerators + " (" + Mathf.RoundToInt(income) + " / " + Mathf.RoundToInt(upkeep) + ")";
        }

        public string GetName()
        {
            return name;
        }
    }

    /// <summary>
    /// An infobox is just one of those info boxes in the gui. It has a location,
    /// an array of lines, and the star info to display.
    /// </summary>
    public class InfoBox
    {
        private InfoType type;

        public bool enabled; //is it enabled or not?
        public Transform location; //where is it?
        public GameObject[] lines; //what are the lines in it? the game objects is so that the git can grab their labels
        public StarInfo info; //what's all the data it needs?

        public float existTime; //how long has it existed in uh, computer time?

        public bool rotatingUp;
        public bool rotatingDown;
        public float rotation;
        public Color lineColour;

        public Vector3 topCorner;
        public Vector3 iconPlace; //the position vector of the iconmanthing on the screen (comments are inconsistant since I didn't really need them here).

        public Vector2 scrollPosition;
        public int selectedInGrid;
        public string lastTooltip; //This is here because it needs to be able to quickly check what the tooltip is, and the GUI skin does not provide access to the text in the current tooltip.

        public InfoBox(Transform newLocation, StarInfo newInfo, Color newLineColour, InfoType newType)
        {
            enabled = true;
            location = newLocation;
            info = newInfo;
            lineColour = newLineColour;
            type = newType;
            lines = new GameObject[2];
            existTime = 0.0f;
        }

        public void RotUp() //Roatate the info box until it is flat.
        {
            // Exact float match: only a rotation of exactly 60 counts as already open, and then no
            // sound plays.
            if (rotation == 60.0f)
            {
                return;
            }
            AudioSource.PlayClipAtPoint(info.openSound, Vector3.zero);
            rotatingDown = false;
            rotatingUp = true;
        }

        //Rotate the info box until it is almost completely face-on.
        public void RotDown()
        {
            if (rotation == 0.0f)
            {
                return;
            }
            rotatingUp = false;
            rotatingDown = true;
        }

        public InfoType GetInfoType()
        {
            return type;
        }

        /// <summary>
        /// Two boxes match when they share location and type, whatever their contents.
        /// </summary>
        public bool isEqual(InfoBox other)
        {
            if (other.location == location && other.type == type)
            {
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// A queued building is an object that is used in the constructor class
    /// to keep track of queued buildings and a number of other pieces of data.
    /// </summary>
    public class QueuedBuilding
    {
        private BuildingType kind; //What kind of building are we making?
        private int cyclesRemaining; //How many cycles are left until the building is complete?
        private bool isBuilding;
        private int totalBuildTime;

        //This creates a queued building of a certain type with a certain build time.
        public QueuedBuilding(BuildingType newBuilding, int buildTime)
        {
            isBuilding = false;
            kind = newBuilding;
            cyclesRemaining = buildTime;
            totalBuildTime = buildTime;
        }

        public BuildingType GetBuildingType()
        {
            return kind; //this just returns the type of the building.
        }

        public bool CheckIsBuilding()
        {
            return isBuilding;
        }
        //returns the build percent.
        public float GetBuildProportion()
        {
            // A build time of 4 with 1 cycle left gives 0.75. A build time of 0 gives 0f/0f, which
            // is NaN.
            return 1.0f - ((float)cyclesRemaining / (float)totalBuildTime);
        }

        public int GetTimeRemaining()
        {
            return cyclesRemaining;
        }

        //This deals with running the build status of the queued building
        public bool IsFinished()
        {
            if (cyclesRemaining == 0) //if the number of cycles is 0
            {
                return true; //then the building is done
            }

            cyclesRemaining--; //otherwise tick the cycles down, and return false to show that the building isn't done yet.
            // Marks that at least one cycle has been spent on this building.
            isBuilding = true;
            return false;
        }
    }

    //This class is a simple data stipping method for laying out space for styletendons -.-
    public class BoxDimensions
    {
        public float currentWidth;
        public float currentHeight;
        public float currentAlpha;
        public float iconWidth;
        public float iconAlpha;
    }

    public class FleetItinerary
    {
        private Transform[] destinations;

        public FleetItinerary(Transform[] newDest)
        {
            destinations = newDest;
        }

        public Line[] GetPathLines(Transform currentStar, Color drawColour)
        {
            if (destinations.Length == 0)
            {
                return new Line[0];
            }

            Line[] lines = new Line[destinations.Length];


            for (int i = 0; i < lines.Length; i++)
            {
                if (i == 0)
                {
                    Debug.Log("Setting up path number 0");
                    lines[i] = new Line(currentStar, destinations[i], drawColour, drawColour);
                }
                else
                {
                    Debug.Log("Setting up path number " + i);
                    lines[i] = new Line(destinations[i-1], destinations[i], drawColour, drawColour);
                }
            }
            return lines;
        }

        /// <summary>
        /// Star indices of the remaining stops, in order; SetIndexN turns this form back into
        /// stars.
        /// </summary>
        public int[] GetIntArray()
        {
            int[] ret = new int[destinations.Length];
            for (int i = 0; i < ret.Length; i++)
            {
                ret[i] = destinations[i].GetComponent<StarScript>().GetIndex();
            }

            return ret;
        }

        /// <summary>
        /// Pops and returns the first stop, but the last stop is returned without being removed, so
        /// once one stop remains every call returns it. Fleet relies on this: after reaching the
        /// final star, toStar equals atStar and travelling stops. The itinerary must not be empty.
        /// </summary>
        public Transform GetNextDest()
        {
            if (destinations.Length == 1)
            {
                return destinations[0];
            }

            Transform[] destinationsCopy = new Transform[destinations.Length - 1];
            Transform retVal = destinations[0];

            for (int i = 0; i < destinationsCopy.Length; i++)
            {
                destinationsCopy[i] = destinations[i + 1];
            }
            destinations = destinationsCopy;
            return retVal;
        }
    }

    public class Fleet
    {
        private float attackStrength = 0.1f;
        private float dudes;
        private Transform atStar;
        private Transform toStar;
        private Transform prevStar;
        private PlayerScript owner;
        public bool selected;
        private int distanceJumped;
        private int jumpTime = 3;
        private int howLongInSystem;
        private int inSystemTime = 2;
        private FleetItinerary itinerary = new FleetItinerary(new Transform[0]);
        private FleetItinerary projectedItinerary;
        public GameEngine engine;
        private Line[] currentPathLines = new Line[0];
        private Line[] projectedPathLines = new Line[0];
        private bool jumping;
        private bool travelling;
        private bool waiting;
        private bool drawingCurrent;
        private bool drawingProjected;
        private Transform currentPathTarget;

        private bool recievingPath;
        private int[] recievingStarIndicies = new int[0];

        public Fleet(PlayerScript newOwner, float newDudes, Transform newLoc)
        {
            owner = newOwner;
            dudes = newDudes;
            atStar = newLoc;
            toStar = newLoc;
        }

        /// <summary>
        /// The drawingCurrent flag stops repeated calls from adding the same lines twice.
        /// </summary>
        public void DrawFleetPath(bool turnOn, Color drawColour)
        {
            if (turnOn && !drawingCurrent)
            {
                currentPathLines = itinerary.GetPathLines(atStar,drawColour);
                for (int i = 0; i < currentPathLines.Length; i++)
                {
                    engine.lineControl.AddLine(currentPathLines[i]);
                }
                drawingCurrent = true;
            }
            if (!turnOn && drawingCurrent)
            {
                for (int i = 0; i < currentPathLines.Length; i++)
                {
                    engine.lineControl.RemoveLine(currentPathLines[i]);
                }
                drawingCurrent = false;
            }
        }

        /// <summary>
        /// Prepares for an itinerary that arrives as numToRecieve star indices, one SetIndexN call
        /// each.
        /// </summary>
        public void SetRecieving(int numToRecieve)
        {
            recievingPath = true;
            recievingStarIndicies = new int[numToRecieve];
        }

        /// <summary>
        /// The itinerary is built as soon as slot numToRecieve - 1 is set, so the last index must
        /// come last. Any slot not yet set still holds 0.
        /// </summary>
        public void SetIndexN(int n, int index)
        {
            if (recievingPath)
            {
                recievingStarIndicies[n] = index;
            }

            if (n == recievingStarIndicies.Length - 1)
            {
                Transform[] itineraryArray = new Transform[recievingStarIndicies.Length];
                for (int i = 0; i < itineraryArray.Length; i++) //for each index in the incoming int[] array
                {
                    itineraryArray[i] = engine.stars.GetStarAtIndex(recievingStarIndicies[i]).transform; //grab the star at that position and pop it into an itinerary of stars.
                }
                FleetItinerary it = new FleetItinerary(itineraryArray);

                SetOrdersRemote(it);
                recievingPath = false;
            }
        }

        public Transform GetAtStar()
        {
            return atStar;
        }

        /// <summary>
        /// Shows the route to pathTarget at full colour and the current route at half brightness.
        /// Asking again for the same target returns the cached itinerary without tracing again.
        /// </summary>
        public FleetItinerary DrawProjectedPath(bool turnOn, Color drawColour, Transform pathTarget)
        {

            if (pathTarget == currentPathTarget) //nothing has changed but idk whether it's visible, just return the projected path thayou know well
            {
                if (!turnOn && drawingProjected) //unlikely this happens, but should be a rare case: the projected target just has never changed....
                {
                    for (int i = 0; i < projectedPathLines.Length; i++)
                        {
                            engine.lineControl.RemoveLine(projectedPathLines[i]);
                        }

                    // Lights the three-hop range around the fleet's star again.
                    engine.stars.Select(3, GetAtStar().GetComponent<StarScript>().GetIndex(), true);

                    drawingProjected = false;
                }
                return projectedItinerary;
            }

            if (pathTarget == null && drawingProjected) //no new destination. de-draw the path.
            {
                for (int i = 0; i < projectedPathLines.Length; i++) //de-draw the path and set the bool to false
                {
                    engine.lineControl.RemoveLine(projectedPathLines[i]);
                }
                drawingProjected = false;

                engine.stars.Select(3, GetAtStar().GetComponent<StarScript>().GetIndex(), true);
                // Only r, g and b are halved, so red (1, 0, 0) becomes (0.5, 0, 0) and alpha stays
                // 1.
                DrawFleetPath(true, new Color(drawColour.r / 2.0f, drawColour.g / 2.0f, drawColour.b / 2.0f));
                return new FleetItinerary(new Transform[0]);
            }

            DrawFleetPath(true, new Color(drawColour.r / 2.0f, drawColour.g / 2.0f, drawColour.b / 2.0f)); //always show current path.

            for (int i = 0; i < projectedPathLines.Length; i++) //always clear the projected path
            {
                engine.lineControl.RemoveLine(projectedPathLines[i]);
            }
            if (turnOn && pathTarget != null)
            {
                // Depth 6 means the target must be at most 5 hops away; farther targets give an
                // empty itinerary.
                projectedItinerary = engine.stars.TraceRoute(pathTarget.GetComponent<StarScript>().GetIndex(), atStar.GetComponent<StarScript>().GetIndex(), 6);

                projectedPathLines = projectedItinerary.GetPathLines(atStar, drawColour);
                for (int i = 0; i < projectedPathLines.Length; i++)
                {
                    engine.lineControl.AddLine(projectedPathLines[i]);
                }
                drawingProjected = true;
            }

            currentPathTarget = pathTarget;

            return projectedItinerary;
        }

        public void LandHere()
        {
            atStar.GetComponent<StarScript>().LandFleet(dudes);
            Destroy();
        }

        public float GetStrength()
        {
            return dudes;
        }

        public float GetAttackPower()
        {
            // With the default attackStrength of 0.1, 50 dudes deal 5.
            return dudes * attackStrength;
        }

        public PlayerScript GetOwner()
        {
            return owner;
        }

        public void SetEngine(GameEngine newEngine)
        {
            engine = newEngine;
        }

        /// <summary>
        /// Goes through the engine instead of setting the itinerary here. SetOrdersRemote is
        /// reached through SetIndexN once every star index has arrived.
        /// </summary>
        public void SetOrders(FleetItinerary newItinerary)
        {
            engine.SetFleetOrders(this, newItinerary);
        }

        /// <summary>
        /// The first stop is popped into toStar and the fleet starts out waiting, so it stays at
        /// its star before the first jump.
        /// </summary>
        private void SetOrdersRemote(FleetItinerary newItinerary)
        {
            itinerary = newItinerary;
            toStar = itinerary.GetNextDest();
            travelling = true;
            waiting = true;
            distanceJumped = 0;
        }

        /// <summary>
        /// Strength is clamped at 0, and the fleet is removed by its next CycleUpdate.
        /// </summary>
        public void DepleteStrength(float damage)
        {
            dudes -= damage;
            Debug.Log("Fleet Took " + damage + " damage, now at strength "+dudes);
            if (dudes <= 0)
            {
                Debug.Log("Fleet Died");
                dudes = 0; //this gets cleaned up in a later function. all that this does is shove it at zero this one time.
            }
        }

        /// <summary>
        /// prevStar is only set when a jump completes, so a fleet that has never jumped cannot
        /// withdraw.
        /// </summary>
        public void Withdraw()
        {
            if (prevStar == null) //can't withdraw if there's nowhere we came from.
            {
                return;
            }

            Transform[] w = { prevStar };

            SetOrders(new FleetItinerary(w));
        }

        /// <summary>
        /// Called once per game cycle. A fleet waits inSystemTime cycles at a star, then jumps for
        /// jumpTime cycles, then arrives at toStar and waits again. It is added to a star's fleet
        /// list on arrival and removed on departure.
        /// </summary>
        public void CycleUpdate()
        {
            if (dudes <= 0) //if the fleet is dead...
            {
                Destroy();
            }

            // This is how a route ends, since GetNextDest keeps handing back the final stop once
            // it is reached.
            if (toStar == atStar)
            {
                travelling = false;
            }

            
            if (itinerary != null && travelling)//If we've been given an itinerary and we have orders to travel...
            {
                if (jumping) //if we're in the middle of a jump
                {
                    distanceJumped++; //increment how far we've come
                    if (distanceJumped >= jumpTime) //if we've gone as far as we need to jump
                    {
                        prevStar = atStar; //on the way out we save the last star we left
                        atStar = toStar; //and set the at star as the one we're going to
                        toStar = itinerary.GetNextDest(); //set up the next star on the list

                        // Starts at -1 because the waiting block below also runs this cycle and
                        // raises it to 0. With inSystemTime 2, the fleet leaves on the second
                        // cycle after the one it arrived in.
                        howLongInSystem = -1; //set us back to be in a new system with nothing happening.
                        jumping = false;
                        waiting = true;

                        atStar.GetComponent<StarScript>().AddFleet(this); //Add this fleet to the new star's fleet list.

                    }
                }
                if (waiting) //if we've come to rest, but are still waiting for orders
                {
                    howLongInSystem++; //begin the countdown to when we leave the system and until we take another order
                    if (howLongInSystem >= inSystemTime) //after a number of cycles
                    {
                        DrawFleetPath(false, Color.red); //turn the path back to default (yay that somehow works)
                        jumping = true; //get ready to hop along
                        waiting = false;

                        atStar.GetComponent<StarScript>().RemoveFleet(this); //Remove this fleet from the star's fleet list.
                    }
                }
            }
        }

        /// <summary>
        /// Fleets of different owners are left untouched. The merged fleet is removed from its
        /// star, owner and engine lists.
        /// </summary>
        public void Merge(Fleet fleetToMergeIn)
        {
            if (fleetToMergeIn.owner == owner) //only fleets with the same owner can be merged.
            {
                dudes += fleetToMergeIn.dudes; //merge em
                fleetToMergeIn.Destroy(); //dissapate their essence
            }
        }

        /// <summary>
        /// Unregisters from star, owner and engine, in that order; SetEngine must have been called
        /// first.
        /// </summary>
        public void Destroy()
        {
            atStar.GetComponent<StarScript>().RemoveFleet(this); //This updates the star data. Remove this fleet.
            owner.RemoveFleet(this); //This updates the player data. Remove this fleet.
            engine.RemoveFleet(this); //This updates the engine data. Remove this fleet.
        }
    }

    //This is a dumby class to ONLY hold the information that we need to make a notification.
    public class Notification
    {
        public string noteInfo = "";
        public float existTime;
        public float currentYPos;
        public float yOffset = 40;
        public float yPos;
        public int location;
        public Color displayColour = Color.white;

        //this just makes a notification.
        public Notification(string newString, Color newColour, int newLoc)
        {
            noteInfo = newString;
            displayColour = newColour;
            existTime = 8.0f;
            location = newLoc;
        }

        /// <summary>
        /// Each call moves the target position down by yOffset, 40 by default. existTime starts at
        /// 8.
        /// </summary>
        public void PushDown()
        {
            yPos += yOffset;
        }
    }

    //This is ANOTHER dumb data container as is my job.
    public class ConnectionsInfo
    {
        public int index;
        public int classnumber = 2;
        public float rating = 250;
        public string starName = "unnamed";
        public Connection[] connections = new Connection[0];
    }

    //Last but not least, this is a rule set for the rules for the stars and things.
    //Perhaps I built some redundancy into the rules class, but oh well.
    //Scrap words me hearties!
    [System.Serializable]
    public class StarRules
    {
        public int numInField;
        public float fieldRadius;

        public int maxConnections;
        public float maxConnectionDistance;

        public float maxHivePop;
        public float maxSpirePop;

        public float hiveGeneration;
        public float spireGeneration;

        public float hiveUpkeep;
        public float spireUpkeep;

        public float batteryUpkeep;

        public int growthBuildTime;
        public int batteryBuildTime;
        public int hiveBuildTime;
        public int spireBuildTime;

        public int terraformTime;

        public float batteryPrice;
        public float hivePrice;
        public float spirePrice;

        public float cycleTime;

        public StarRules()
        {
        }

        /// <summary>
        /// Copies each field by hand, so a field added to StarRules must be added here too or
        /// copies lose it.
        /// </summary>
        public StarRules(StarRules copyThis)
        {
            this.numInField = copyThis.numInField;
            this.fieldRadius = copyThis.fieldRadius;
            this.maxConnections = copyThis.maxConnections;
            this.maxConnectionDistance = copyThis.maxConnectionDistance;
            this.maxHivePop = copyThis.maxHivePop;
            this.maxSpirePop = copyThis.maxSpirePop;
            this.hiveGeneration = copyThis.hiveGeneration;
            this.spireGeneration = copyThis.spireGeneration;
            this.hiveUpkeep = copyThis.hiveUpkeep;
            this.spireUpkeep = copyThis.spireUpkeep;
            this.batteryUpkeep = copyThis.batteryUpkeep;
            this.growthBuildTime = copyThis.growthBuildTime;
            this.batteryBuildTime = copyThis.batteryBuildTime;
            this.hiveBuildTime = copyThis.hiveBuildTime;
            this.spireBuildTime = copyThis.spireBuildTime;
            this.terraformTime = copyThis.terraformTime;
            this.batteryPrice = copyThis.batteryPrice;
            this.hivePrice = copyThis.hivePrice;
            this.spirePrice = copyThis.spirePrice;
            this.cycleTime = copyThis.cycleTime;
        }
    }

    /// <summary>
    /// Code to test if the mouse is over a gui element and registery functions
    /// for elements so that they can be accessed globally.
    /// </summary>
    public static class UI
    {
        public static RegisteredRects registeredRects = new RegisteredRects();

        /// <summary>
        /// Keyed by name, so each name holds one rect.
        /// </summary>
        public sealed class RegisteredRects : Dictionary<string, Rect>
        {
            /// <summary>
            /// Lists every entry as [name:rect] in dictionary order.
            /// </summary>
            public string toString
            {
                get
                {
                    string str = "";

                    foreach (var r in this)
                    {
                        str += "[" + r.Key + ":" + r.Value.ToString() + "]";
                    }

                    return str;
                }
            }
        }

        /// <summary>
        /// Input.mousePosition counts y up from the bottom while GUI rects count down from the top,
        /// so y is flipped. On a 1080-high screen, a mouse y of 100 is tested as 980.
        /// </summary>
        public static bool isMouseOverGUI
        {
            get
            {
                foreach (var r in registeredRects)
                {
                    var rect = r.Value;
                    var mousePos = Input.mousePosition;
                    mousePos.y = Screen.height - mousePos.y;
                    if (rect.Contains(mousePos)) return true;
                }

                return false;
            }
        }
    }
}
