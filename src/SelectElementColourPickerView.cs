/*
 * Pairs a pooled colour-picker GameObject with the ColorPicker component found under it. A static
 * holder is created on first use and carries a ColourPickerPoolHandler, whose Awake loads the
 * picker template from Resources and builds the pool. Create takes an instance from that pool, and
 * Destroy hands the GameObject back to it rather than destroying it.
 */
using System;
using AdvancedColorPicker;
using UnityEngine;
using Object = UnityEngine.Object;

public sealed class SelectElementColourPickerView
{
    #region QUEUING MECHANISM

    class ColourPickerPoolHandler : MonoBehaviour
    {
        private GameObjectSimPool colourPickerPool;

        void Awake()
        {
            var colourPickerTemplate = Resources.Load<GameObject>("UI/ApexColourPicker");
            colourPickerPool = new GameObjectSimPool(() =>
                                                     {
                                                         return GameObject.Instantiate(colourPickerTemplate);
                                                     },null,null,"SelectElementColourPickerView - Colour Picker Pool");
        }

        /// <summary>
        /// Instances come only from here, because SetReferences is private and must fill go and
        /// picker.
        /// </summary>
        public SelectElementColourPickerView CreateColourPicker()
        {
            var go = colourPickerPool.Create();
            var set = new SelectElementColourPickerView();
            set.SetReferences(go);
            return set;
        }

        public void DestroyInfo(SelectElementColourPickerView colourPicker)
        {
            colourPickerPool.Destroy(colourPicker.go);
        }
    }

    private static ColourPickerPoolHandler m_Container;

    private static ColourPickerPoolHandler container
    {
        get
        {
            // Unity's overloaded == also treats a destroyed holder as null, so a new holder and
            // pool are made after the old one is destroyed.
            if (m_Container == null)
            {
                var go = new GameObject("SelectElementColourPickerContainer");
                // AddComponent runs Awake at once on the new active object, so the pool exists
                // before the first CreateColourPicker call.
                m_Container = go.AddComponent<ColourPickerPoolHandler>();
            }

            return m_Container;
        }
    }

    public static SelectElementColourPickerView Create()
    {
        return container.CreateColourPicker();
    }

    #endregion ~ QUEUING MECHANISM

    //START

    #region REFERECNES

    public GameObject go { get; private set; }

    public ColorPicker picker { get; private set; }

    #endregion REFERECNES

    //PRIVATE

    private void SetReferences(GameObject colourPicker)
    {
        this.go = colourPicker;
        // Searches the instance and its children; picker stays null if the template has no
        // ColorPicker.
        this.picker = go.GetComponentInChildren<ColorPicker>();
    }

    public void Destroy()
    {
        container.DestroyInfo(this);
    }
}
