/*
 * Holds one asset download per URL, together with every game object waiting for it, the coroutine
 * that runs it and its result. Add reuses the queued entry that CameraController.FindQueuedAsset
 * finds for the same URL, so several objects share one download; otherwise it appends a new entry.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AssetDownloadData
{
	public string url;
	public List<GameObject> refObjs; // 不同的引用物体同一个url时可能出现
	public bool isDownloading;
	public IEnumerator downloadAssetBundleFunc;
	public Object downloadedObject;

	public AssetDownloadData(string _url)
	{
		url = _url;
		refObjs = new List<GameObject>();
		downloadedObject = null;
		isDownloading = false;
		downloadAssetBundleFunc = null;
	}

	public void AddRefObject(GameObject refObj)
	{
		refObjs.Add(refObj);
	}

	public static AssetDownloadData Add(List<AssetDownloadData> queue, string _url, GameObject refObj)
	{
		CameraController cameraController = CameraController.self; // 相机控制器
		AssetDownloadData downloadData = null; // 一个url对应一个downloadData但是可以用于下载不同的引用对象
		// The returned index is read straight from queue, so it must match positions in this same
		// list.
		int index = cameraController.FindQueuedAsset(_url); // 这里是用url来查找的：用于下载物体res_ash:lib的url是同一个
		if (index >= 0) // 找到了则返回
		{
			downloadData = queue[index];
		}
		else // 没找到则新建AssetDownloadData对象
		{
			downloadData = new AssetDownloadData(_url);
			queue.Add(downloadData);
		}
		downloadData.AddRefObject(refObj);
		return downloadData;
	}
}
