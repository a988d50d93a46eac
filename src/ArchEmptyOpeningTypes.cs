/*
 * Holds the door and window opening prototypes in one resource asset. The static emptyOpenings
 * property loads that asset on first access and caches it. GetType looks an id up in both
 * prototypes.
 */
using System;
using UnityEngine;

/** Widget asset definition. */
[Serializable]
public class ArchEmptyOpeningPrototype: ArchOpeningPrototype
{
	public SizeEvaluator.Axes defaultSize;
}

/** Manages window and door widgets. */
[CreateAssetMenu(fileName = "OpeningTypes", menuName = "Opening/EmptyOpenings")]
public sealed class ArchEmptyOpeningTypes: ScriptableObject
{
	public ArchEmptyOpeningPrototype doorOpening;
	public ArchEmptyOpeningPrototype windowOpening;

	/** Gets all arch opening types. */
	public ArchEmptyOpeningPrototype[] all { get {
		return new [] {
			doorOpening, windowOpening
		};
	} }

	/** Gets an arch opening type by ID. */
	public ArchEmptyOpeningPrototype GetType(string id) {
		foreach(var designer in all) {
			// Each stored id is lower-cased in place before the comparison, but the argument is
			// not lower-cased, so only a lower-case id can match.
			designer.id = designer.id.ToLower();
			if(designer.id == id) return designer;
		}
		// Reached when neither prototype's id matches.
		throw new Exception("Unable to Get Opening Type: " + id);
	}

    private static ArchEmptyOpeningTypes _instance;
	public static ArchEmptyOpeningTypes emptyOpenings { get {
		if(_instance == null)
			_instance = Resources.Load<ArchEmptyOpeningTypes>("Openings/OpeningTypes");
		return _instance;
	} }
}
