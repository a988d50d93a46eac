/*
 * Wraps any kind of wall opening, whether door, window or empty opening, in one component that
 * shares its entity with the opening's 2D reference. Create checks the Opening's door, window and
 * emptyOpening fields in that order and builds the matching reference for the first non-null one.
 * SetupComponent then adds the reference to the structure's list for that kind and attaches this
 * component to the same entity. Create next caches the component on the entity and hooks the
 * entity's procedural view to a modification check on the 3D source object. Last, it registers the
 * component with the structure's opening tracker. RemoveCacheAndTrack undoes the caching and the
 * tracker registration.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using Vectrosity;
using Walkthrough2D.Sketch;

namespace Walkthrough2D
{
    public class RawOpening : BaseComponent
    {
        /// <summary>
        /// Set to the structure's tracker in Create; RemoveCacheAndTrack needs it to unregister
        /// this component.
        /// </summary>
        ComponentTracker<RawOpening> openings;
        public Opening opening { get; private set; }
        public Door door3D { get; private set; }
        public DoorReference door2D { get; private set; }

        public Window window3D { get; private set; }
        public WindowReference window2D { get; private set; }
        public EmptyOpening emptyOpening3D { get; private set; }
        public EmptyOpeningReference emptyOpening2D { get; private set; }
        public ProceduralView view { get; private set; }
        public HandleWidget startHandle;
        public HandleWidget endHandle;

        public WalkthroughMeasurable measurable;

        public static RawOpening Create(Opening opening, W2DStructure structure, bool attachSelectable = false)
        {
            BaseEntity baseEntity = null;
            GameObject gameObject = null;
            RawOpening rawOpening = null;
            // An Opening with more than one kind set is treated as a door, because the door check
            // comes first.
            if (opening.door != null)
            {
                DoorReference doorReference = DoorReference.Create(opening.door, structure);
                doorReference.door = opening.door;
                gameObject = opening.door.gameObject;
                
                // The generic type ties the reference to the structure list of the same kind, so a
                // DoorReference can only go into structure.doors.
                SetupComponent(out baseEntity, out rawOpening, doorReference, structure.doors, opening);

                if (attachSelectable)
                {
                    GenerateSelectables.AddDoorSelectableComponent(doorReference, structure);
                }
            }
            else if (opening.window != null)
            {
                // Unlike doors and empty openings, a window reference is parented to the window
                // holder and bound to the structure camera here.
                WindowReference windowReference = WindowReference.Create(opening.window, structure.windowHolder.transform, structure.camera.unityCamera);
                gameObject = opening.window.gameObject;

                SetupComponent(out baseEntity, out rawOpening, windowReference, structure.windows, opening);

                if (attachSelectable)
                {
                    GenerateSelectables.AddWindowSelectableComponent(windowReference, structure);
                }
            }
            else if (opening.emptyOpening != null)
            {
                EmptyOpeningReference emptyOpeningReference = EmptyOpeningReference.Create(opening, structure);
                // For empty openings, the GameObject watched for modification comes from the
                // Opening itself, not from a door or window object.
                gameObject = emptyOpeningReference.opening.GetGameObject();

                SetupComponent(out baseEntity, out rawOpening, emptyOpeningReference, structure.openings, opening);

                if (attachSelectable)
                {
                    GenerateSelectables.AddEmptyOpeningSelectableComponent(emptyOpeningReference, structure);
                }
            }
            else
            {
                // Reached only when none of door, window or emptyOpening is set.
                throw new NotImplementedException("Invalid Opening type detected!");
            }

            if (baseEntity == null)
            {
                throw new NullReferenceException("Unable to find the entity from opening reference");
            }

            rawOpening.openings = structure.openingTracker;
            baseEntity.cached.rawOpening2D = rawOpening;

            // Expects the reference's own Create to have left a procedural view cached on the
            // entity. EmptyOpeningReference.Create attaches one through
            // AddorGetDefaultProceduralView.
            rawOpening.view = baseEntity.cached.proceduralView;
            // The view is told it needs rebuilding when the source 3D object appears in the
            // structure's modified3Ds set.
            rawOpening.view.SetNeedsModifyChecker(new IsSourceModified(gameObject, structure.modified3Ds));

            structure.openingTracker.AddComponent(rawOpening);

            if (rawOpening.view == null)
            {
                throw new InvalidProgramException("All opening must attached their procedural view before a valid component");
            }

            if (structure.openingTracker == null)
                throw new InvalidProgramException("Unable to create RawOpening without the tracker");

            return rawOpening;
        }

        static void SetupComponent<T>(out BaseEntity entity, out RawOpening rawOpening, T mainComponent, System.Collections.Generic.List<T> list, Opening opening) where T : BaseComponent
        {
            // The entity is taken from the already created reference, so the RawOpening ends up on
            // that same entity instead of on a new one.
            entity = mainComponent.entity;
            list.Add(mainComponent);

            rawOpening = entity.AddComponent<RawOpening>();
            rawOpening.opening = opening;
        }

        public void RemoveCacheAndTrack()
        {
            // Clears the entity cache before removing the component from the tracker, so later
            // lookups through the cache no longer return it.
            entity.cached.rawOpening2D = null;
            openings.RemovedComponent(this);
        }
    }
}
