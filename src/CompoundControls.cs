/*
 * Draws a label and, in a rect of the same size just to its right, a horizontal slider from 0 to
 * the given maximum, returning the new value.
 */
using UnityEngine;

public class CompoundControls : MonoBehaviour {
	
	public static float LabelSlider(Rect screenRect, float sliderValue, float sliderMaxValue, string labelText) {
		GUI.Label(screenRect, labelText);
		// Rect is a struct, so shifting x leaves the caller's rect unchanged.
		screenRect.x += screenRect.width;
		sliderValue = GUI.HorizontalSlider(screenRect,sliderValue,0.0f,sliderMaxValue);
		return sliderValue;
	}
	
	public static float LabelSlider(Rect screenRect, float sliderValue, float sliderMaxValue, string labelText, GUIStyle slider, GUIStyle thumb) {
		GUI.Label(screenRect, labelText);
		screenRect.x += screenRect.width;
		sliderValue = GUI.HorizontalSlider(screenRect, sliderValue,0.0f,sliderMaxValue, slider, thumb);
		return sliderValue;
	}
}
