/*
 * Holds the plain data types the game passes around: line, circle and triangle records with
 * colours and an existTime counter, the game's enums, a player's chat name and colour, and a
 * connection to a target transform. Only small constructors and equality checks carry logic.
 */
using UnityEngine;

namespace HelperClasses {
	#region Three planet system classes
	[System.Serializable]
	public class Line { //A serializable line
		public bool enabled;
		public Transform start;
		public Transform end;
		public Color startColour;
		public Color endColour;
		public float endMargin;
		public float existTime;
		public Line(bool newEnabled, Transform newStart, Transform newEnd, Color newStartColour, Color newEndColour, float newEndMargin) {
			enabled = newEnabled;
			start = newStart;
			end = newEnd;
			startColour = newStartColour;
			endColour = newEndColour;
			endMargin = newEndMargin;
			existTime = 0.0f;
		}
		
		public Line(Transform newStart, Transform newEnd, Color newStartColour, Color newEndColour, float newEndMargin) : this(true, newStart, newEnd, newStartColour, newEndColour, newEndMargin) {
		}
		
		/// <summary>
		/// Without a margin, a line gets an endMargin of 0.4.
		/// </summary>
		public Line(Transform newStart, Transform newEnd, Color newStartColour, Color newEndColour) : this(true, newStart, newEnd, newStartColour, newEndColour, 0.4f) {
		}
		
		/// <summary>
		/// Copies each field; the start and end Transforms are shared references, not duplicated
		/// objects.
		/// </summary>
		public Line(Line copy) {
			enabled = copy.enabled;
			start = copy.start;
			end = copy.end;
			startColour = copy.startColour;
			endColour = copy.endColour;
			endMargin = copy.endMargin;
			existTime = copy.existTime;
		}
		
		public override string ToString () {
			return "Start- " + start.position + ", End- " + end.position;
		}
		
		public bool isEqual(Line other) {
			// Direction does not matter: A to B equals B to A, since the test matches the ends
			// either way round.
			if(other.start == start && other.end == end || other.end == start && other.start == end) {
				return true;
			}
			return false;
		}
	}
	[System.Serializable]
	public class Circle {//A serializable Circle
		public bool enabled; //Is it a current circle
		public Transform location; //Central location of the circle
		public Color colour; //Colour of the circle
		public float existTime; //Existing time
		
		public Circle(Transform newLocation, Color newColour) {
			enabled = true;
			location = newLocation;
			colour = newColour;
			existTime = 0.0f;
		}
		
		public bool isEqual(Circle other) {
			// Two circles match when they sit on the same Transform, whatever their colour.
			if(other.location == location) {
				return true;
			}
			return false;
		}
	}
	[System.Serializable]
	public class Triangle { //A serializable Triangle
		public bool enabled; //Is it a current triangle
		public Transform location; //Centroid of the triangle
		public Color colour; //Colour
		public float existTime; //Existing time
		public float rotSpeed; //Rotational Speed
		
		public Triangle(Transform newLocation, float newRotSpeed, Color newColour) {
			enabled = true;
			location = newLocation;
			rotSpeed = newRotSpeed;
			colour = newColour;
			existTime = 0.0f;
		}
		
		public bool isEqual(Triangle other) {
			// Only the same Triangle object matches; two triangles with equal fields are not
			// equal.
			if(other == this) {
				return true;
			}
			return false;
		}
	}
	#endregion
	
	#region Game enums and chat settings
	public enum PlanetClass { BARREN, DESERT, TERRESTRIAL, AQUATIC, JUNGLE }
	
	/// <summary>
	/// GameEngine sends these as ints in production RPCs, so the order of members fixes the numbers
	/// every peer must share.
	/// </summary>
	public enum BuildingType { BATTERY, GROWTH, HIVE, SPIRE, TERRAFORMER }
	
	public enum InfoType { STAR, BUILDMENU, RESMENU, MILMENU, FLEETMENU, FIGHTMENU }
	
	public enum Faction { VIRALI, AMARIL, KALDOR }
	
	public class ChatInfo { //The name and colour a player chats with
		public string name;
		public Color colour;
		
		public ChatInfo(string newName, Color newColour) {
			name = newName;
			colour = newColour;
		}
	}
	#endregion
	
	#region Planet Connection Classes
	[System.Serializable]
	public class Connection {
		private bool valid;
		private Transform target;
		
		/// <summary>
		/// A connection built this way stays invalid: valid defaults to false and target to null.
		/// </summary>
		public Connection() {
		}
		
		public Connection(Transform newTarget) {
			target = newTarget;
			valid = true;
		}
		
		public Transform GetTarget() {
			// An invalid connection logs an error and yields null, so callers can check GetValid
			// first.
			if(valid) {
				return target;
			}
			else {
				Debug.LogError("This Connection is INVALID");
				return null;
			}
		}
		
		public bool GetValid() {
			return valid;
		}
	}
	#endregion
}
