/// <summary>
/// Six undo scopes, numbered 0 to 5, starting from All.
/// </summary>
public enum WhatToUndo
{
    All = 0,
    AllOtherThanCreation = 1,
    WallCreationAndChange = 2,
    WallDeletion = 3,
    OpeningsAndObjects = 4,
    NotWallsOpeningsObjects = 5
}
