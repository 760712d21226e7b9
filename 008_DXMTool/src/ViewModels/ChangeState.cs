namespace DXMTool.ViewModels
{
    /// <summary>
    /// What the Modify Multiple Registers tab does with one register property: write the entered
    /// value (Set), write the property's default (Default), or leave it as it is (Unchanged).
    /// </summary>
    public enum ChangeState
    {
        Default,
        Set,
        Unchanged
    }
}
