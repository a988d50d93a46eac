/*
 * Static callbacks that connect the selection menu's apply-to grid views to the camera controller.
 * They apply a clicked material, variant or asset to the selected object, and show or hide
 * skirting for the current view and each connected view. They also supply variant tint colours for
 * grid cells, mark the grid cell that matches what is currently applied, and fill the apply-to
 * dropdown with its scope labels. The class keeps no state of its own. Each method reads the
 * shared singletons CameraController.self and SelectionMenuManager.Instance when it is called, so
 * those must exist before any callback fires.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using static SelectElementGrid;

public class ApplyMaterialDelegatesHandler
{
    /// <summary>
    /// Private constructor, so the class is used only through its static members.
    /// </summary>
    private ApplyMaterialDelegatesHandler() { }

    /// <summary>
    /// Shows or hides skirting for the current selection when the view's toggle changes. It then
    /// does the same for each connected view whose selection is also a Skirting, passing the same
    /// flag so they all end up in one state.
    /// </summary>
    public static void OnShowToggleValueChanged(SelectElementViewHandler viewHandler, bool flag)
    {
        CameraController camControl = CameraController.self;
        SelectionMenuManager selectionMenuManager = SelectionMenuManager.Instance;
        // Once a skirting is found, this cast is used without a check, so a handler whose
        // selection is a Skirting must be a SelectElementApplyToViewHandler.
        SelectElementApplyToViewHandler _viewHandler = viewHandler as SelectElementApplyToViewHandler;
        Skirting skirting = viewHandler.GetCurrentSelectionObject() as Skirting;

        if (skirting != null)
        {
            Debug.LogWarning(viewHandler.viewHandlerName);

            ApplyData applyData = new ApplyData(_viewHandler.mcApplyType, skirting.profileAssetPath);
            // Only this primary skirting has whichSide copied onto its apply data; the apply data
            // for the connected skirtings below is built without it.
            applyData.whichSide = skirting.whichSide;
            camControl.EnableSkirting(applyData, skirting, flag);

            // Connected views are looked up in the menu manager's view handler map; a null list
            // means only the primary skirting is updated.
            List<SelectElementViewHandler> connectedViewHandlerList = viewHandler.GetConnectedViewHandlers(selectionMenuManager.viewHandlerMap);
            if (connectedViewHandlerList != null)
            {
                int count = connectedViewHandlerList.Count;
                for (int i = 0; i < count; ++i)
                {
                    // Each connected handler is cast and used without a check, so every entry in
                    // the list must be an apply-to view handler.
                    SelectElementApplyToViewHandler connectedViewHandler = connectedViewHandlerList[i] as SelectElementApplyToViewHandler;
                    Skirting connected_skirting = connectedViewHandler.GetCurrentSelectionObject() as Skirting;
                    if (connected_skirting != null)
                    {
                        ApplyData connected_applyData = new ApplyData(connectedViewHandler.mcApplyType, connected_skirting.profileAssetPath);
                        camControl.EnableSkirting(connected_applyData, connected_skirting, flag);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Builds apply data for the clicked cell through the handler's CreateApplyData, passing
    /// variantIndex through unchanged. The result is applied to whatever object the camera
    /// controller currently has selected.
    /// </summary>
    public static void OnSelectElementViewHandlerCellClicked(
        SelectElementApplyToViewHandler handler,
        ApplyType applyType,
        object obj,
        int variantIndex = -1
    )
    {
        CameraController camControl = CameraController.self;
        SelectionMenuManager selectionMenuManager = SelectionMenuManager.Instance;

        ApplyData applyData = handler.CreateApplyData(applyType, obj, variantIndex);

        //line skirting data update whichSide value
        Skirting skirting = handler.GetCurrentSelectionObject() as Skirting;
        if (skirting != null)
        {
            // For selections that are not skirtings, whichSide stays as CreateApplyData produced
            // it.
            applyData.whichSide = skirting.whichSide;
        }

        camControl.ApplyMaterial(applyData, camControl.selectedObj);
    }

    /// <summary>
    /// Returns one tint per variant from CameraController.GetVariants(null), in the same order, so
    /// index i in the result is variant i; for example, three variants give a three-element colour
    /// array. Returns null when the handler's combined apply type lacks VARIANT or when no variants
    /// come back.
    /// </summary>
    public static Color[] SelectElementViewHandlerGetTints(SelectElementApplyToViewHandler handler)
    {
        if (!ApplyData.ApplyTypeHas(handler.combinedApplyType, ApplyType.VARIANT))
            return null;

        Color[] retColors = null;
        VariantInfo[] variants = CameraController.GetVariants(null);
        if (variants != null)
        {
            int count = variants.Length;
            retColors = new Color[count];
            for (int i = 0; i < count; ++i)
                retColors[i] = variants[i].colour;
        }
        return retColors;
    }

    /// <summary>
    /// Decides whether a grid cell shows what the selected object currently uses. The checks run in
    /// priority order: MATERIAL first, then VARIANT, then a file ID match for every other type. On
    /// a match it selects the cell's ApplyToGridCellRef without its delegate and returns true.
    /// </summary>
    public static bool UpdateSelectedGridCell(
        SelectElementApplyToViewHandler handler,
        GridItemInstance itemInstance,
        ApplyType applyType,
        object obj,
        int variantIndex = -1
    )
    {
        //check selected by comparing texture calculated values materials by constructing a Material
        bool isSelected = false;

        if (ApplyData.ApplyTypeHas(applyType, ApplyType.MATERIAL))
        {
            Material mat = CameraController.self.GetSelectedObjectMaterialSpecific(
                new ApplyData(applyType, null),
                null
            );

            if (mat != null)
            {
                Texture otherTex = obj as Texture;

                // A match is either the very same main texture object as the cell's Texture or,
                // failing that, equal material properties against the material loaded from
                // Resources at the cell's asset path.
                bool blTextureMatch = (mat.mainTexture == otherTex);

                isSelected = blTextureMatch || Utils.CompareMaterialProperties(
                    mat,
                    Resources.Load<Material>(handler.GetAssetPath(obj)),
                    false,
                    true
                );
            }
        }
        else if (ApplyData.ApplyTypeHas(applyType, ApplyType.VARIANT))
        {
            string varStr = CameraController.self.GetSelectedObjectID(
                new ApplyData(applyType, null),
                null
            );

            // Variants are matched by comparing the cell's index as text with the stored ID, so
            // variantIndex 2 matches "2"; a null ID means no cell is selected.
            isSelected = (varStr != null && variantIndex.ToString() == varStr);
        }
        else
        {
            string selectedFileID = CameraController.self.GetSelectedObjectID(
                new ApplyData(applyType, null),
                null
            );

            // For other types the test is a substring check on the cell's asset path, not
            // equality: an ID "Wood01" matches a path such as "Materials/Wood01".
            isSelected = (selectedFileID != null && handler.GetAssetPath(obj).Contains(selectedFileID));
        }

        if (isSelected)
        {
            // The cell ref is searched among the item's children and is used without a check, so
            // every selectable cell prefab needs one.
            SelectElementApplyToViewHandler.ApplyToGridCellRef cellRefComp =
                itemInstance.go.GetComponentInChildren<SelectElementApplyToViewHandler.ApplyToGridCellRef>();

            cellRefComp.Select(withDelegate: false);
        }
        return isSelected;
    }

    /// <summary>
    /// Shows the apply-to dropdown panel only for handlers that support apply-to, and sets its
    /// label from the handler's default scope; handlers without apply-to get the "Selected" label.
    /// A null handler, or one that is not an apply-to handler, returns early and leaves the panel
    /// as it was.
    /// </summary>
    public static void SetDefaultApplyToSelection(SelectElementViewHandler viewHandler)
    {
        if (viewHandler == null)
            return;

        SelectElementApplyToViewHandler applyToViewHandler = viewHandler as SelectElementApplyToViewHandler;
        if (applyToViewHandler == null)
            return;

        CameraController camControl = CameraController.self;
        SelectionView selectionView = SelectionMenuManager.Instance.selectionView;

        //hide/show applyTo panel in the Materials
        selectionView.SetApplyToDropdownPanelActive(applyToViewHandler.hasApplyTo);

        if (applyToViewHandler.hasApplyTo)
        {
            // Scope labels are SINGLE "Selected", ROOM "Room", STOREY "Floor" and BUILDING
            // "Property"; any other value leaves the label unchanged. They must stay in step with
            // OnApplyToDropDownOptionsClicked.
            switch (applyToViewHandler.defaultApplyTo)
            {
                case ApplyTo.SINGLE:
                    selectionView.SetApplyToDropDownOptionData("Selected");
                    break;
                case ApplyTo.ROOM:
                    selectionView.SetApplyToDropDownOptionData("Room");
                    break;
                case ApplyTo.STOREY:
                    selectionView.SetApplyToDropDownOptionData("Floor");
                    break;
                case ApplyTo.BUILDING:
                    selectionView.SetApplyToDropDownOptionData("Property");
                    break;
            }
        }
        else
        {
            selectionView.SetApplyToDropDownOptionData("Selected");
        }
    }

    /// <summary>
    /// Builds one dropdown option for a scope, using the same labels as SetDefaultApplyToSelection,
    /// and attaches the caller's click action. An ApplyTo value outside the four cases gives an
    /// option whose text keeps OptionData's default.
    /// </summary>
    public static APEXDropdown.OptionData OnApplyToDropDownOptionsClicked(ApplyTo type, UnityAction onClick)
    {
        APEXDropdown.OptionData option = new APEXDropdown.OptionData();

        switch (type)
        {
            case ApplyTo.SINGLE:
                option.text = "Selected";
                break;
            case ApplyTo.ROOM:
                option.text = "Room";
                break;
            case ApplyTo.STOREY:
                option.text = "Floor";
                break;
            case ApplyTo.BUILDING:
                option.text = "Property";
                break;
        }
        option.onClick = onClick;
        return option;
    }
}
