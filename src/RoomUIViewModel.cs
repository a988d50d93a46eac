/*
 * Shows the current room's photos as thumbnails in a strip that opens and closes by scaling its
 * holder. PopulateRoomPhotos rebuilds the thumbnails from the nodes given, and a 360 degree
 * photo's thumbnail opens that photo in the base class viewer.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The strip of photos of the current room above the bottom bar. A 360 degree photo opens in the full screen viewer.
/// </summary>
public class RoomUIViewModel : PanoramicUIViewModel
{
    [SerializeField] private RectTransform photoHolder;
    [SerializeField] private RectTransform photoContent;
    [SerializeField] private GameObject photoThumbnailPrefab;

    private readonly List<GameObject> thumbnails = new List<GameObject>();

    public bool isOpen { get; private set; }

    /// <summary>
    /// Without a photo holder, the view's own rect opens and closes.
    /// </summary>
    private RectTransform holder => photoHolder != null ? photoHolder : transform as RectTransform;

    public void Open(bool animate)
    {
        isOpen = true;
        var target = holder;
        // Stops a running scale tween so it cannot override the new scale.
        target.DOKill();
        target.gameObject.SetActive(true);
        if (animate)
        {
            // Grows from zero height to full height over 0.15 seconds.
            target.localScale = new Vector3(1, 0, 1);
            target.DOScale(Vector3.one, 0.15f);
        }
        else
        {
            target.localScale = Vector3.one;
        }
    }

    public void Close()
    {
        isOpen = false;
        var target = holder;
        target.DOKill();
        // Full scale is restored so that a tween stopped half-way leaves no shrunk strip for the
        // next open.
        target.localScale = Vector3.one;
        target.gameObject.SetActive(false);
    }

    public void PopulateRoomPhotos(PhotoNode[] photoNodes)
    {
        foreach (var thumbnail in thumbnails)
        {
            Destroy(thumbnail);
        }
        thumbnails.Clear();

        // The old thumbnails are already gone, so null nodes leave the strip empty.
        if (photoNodes == null || photoThumbnailPrefab == null) return;

        Transform parent = photoContent != null ? photoContent : holder;
        foreach (var photoNode in photoNodes)
        {
            var node = photoNode;
            var thumbnail = Instantiate(photoThumbnailPrefab, parent, false);
            thumbnail.name = node.key;
            thumbnail.SetActive(true);

            var image = thumbnail.GetComponentInChildren<Image>();
            // Without a sprite child, the prefab's image is kept.
            if (image != null && node.HasChild<SpriteNode>(PhotoNode.SPRITE_CHILD))
            {
                image.sprite = node.FindChild<SpriteNode>(PhotoNode.SPRITE_CHILD).sprite;
            }

            var button = thumbnail.GetComponentInChildren<Button>();
            // Only 360 degree photos open on click.
            if (button != null && node.PhotoType == PhotoNode.TYPE.JPG_360)
            {
                button.onClick.AddListener(() => OpenPanorama(node));
            }

            thumbnails.Add(thumbnail);
        }
    }
}
