/*
 * Holds one chosen mod's type string, id and price; the properties allow only reads from outside
 * the struct.
 */
using UnityEngine;

public struct Mod {

	private string type;
	private int id;
	private int price;
		
	public Mod(string type, int id, int price){
		this.type = type;
		this.id = id;
		this.price = price;
	}

	public string _type{
		get {return type;}
		private set{type = value;}
	}
	
	public int _id{
		get {return id;}
		private set{id = value;}
	}
	
	public int _price{
		get {return price;}
		private set{price = value;}
	}	

}
