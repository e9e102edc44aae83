/*
 * Holds an id, a RehberId, a time and a Hareket text; Giris is true only when Hareket is exactly
 * "Giriş", case included.
 */
using Torteto;
using System;
using System.Runtime.Serialization.Json;

public class HareketResmiIstegi
{
  public int Id { get; set; }
  public int RehberId { get; set; }
  public DateTime Zaman { get; set; }
  public String Hareket { get; set; }
  public bool Giris { get => Hareket == "Giriş"; }
}
