/*
 * Asset data for one knowledge panel entry. Each readable text field is NonSerialized and paired
 * with a serialized string ending in Hash. Only those hash strings, the sprite and the redacted
 * flag are saved in the asset. The readable strings stay null after load until something assigns
 * them.
 */
using UnityEngine;
public class KnowledgePanelEntryData : UniqueIdScriptableObject
{
	[System.NonSerialized] public string title;
	/// <summary>
	/// The saved counterpart of title; the same pairing repeats for every text field below.
	/// </summary>
	public string titleHash;
	public Sprite sprite;
	[System.NonSerialized] [TextArea(5,10)][Space(10)] 
	public string longDescription;
	public string longDescriptionHash;
	[System.NonSerialized, TextArea(5,10)] public string quote;
	public string quoteHash;
	// Extra
	[System.NonSerialized] [Header("Optional Fields")] 
	public string category;	
	public string categoryHash;
	
	[System.NonSerialized]
	public string techTree;
	public string techTreeHash;
	
	[System.NonSerialized]
	public string fuel;
	public string fuelHash;
	
	[System.NonSerialized]
	public string biome;
	public string biomeHash;
	
	[System.NonSerialized]
	public string harvestable;
	public string harvestableHash;
	
	[System.NonSerialized]
	public string yield;
	public string yieldHash;

	[System.NonSerialized] [Header("Statistics")]
	public string statistic1Label;
	public string statistic1LabelHash;
	
	[System.NonSerialized, TextArea]
	public string statistic1Field;
	public string statistic1FieldHash;
	
	[System.NonSerialized] [Space(10)]
	public string statistic2Label;
	public string statistic2LabelHash;
	
	[System.NonSerialized, TextArea]
	public string statistic2Field;
	public string statistic2FieldHash;
	
	[System.NonSerialized] [Space(10)]
	public string statistic3Label;
	public string statistic3LabelHash;
	
	[System.NonSerialized, TextArea]
	public string statistic3Field;
	public string statistic3FieldHash;
	
	[System.NonSerialized] [Space(10)]
	public string statistic4Label;
	public string statistic4LabelHash;
	
	[System.NonSerialized, TextArea]
	public string statistic4Field;
	public string statistic4FieldHash;

	/// <summary>
	/// Unlike the text fields, redacted is stored directly in the asset with no hash partner.
	/// </summary>
	[Space(10)] 
	public bool redacted;
}
