/*
 * Builds the sky plaza procedurally and registers what players can use there. The fountain sits at
 * the centre under a spinning crystal with its own light. Around it go a bench ring with gardens,
 * a colonnade, pillar rows and bridges on the four cardinal corridors, randomly scattered houses
 * and trees, and far-off islets. Heights passed to SB are relative, while positions handed to
 * seats, interactables, pivots and night lights add SkyY explicitly. The methods share the seats,
 * interactables, canopyLists, canopyTarget, reserved and srng state, and the house, tree and
 * planter placement depends on the order it consumes srng and fills the reserved areas.
 */
using UnityEngine;
namespace SelvaNex
{
public partial class WorldMode : MonoBehaviour
{
/// <summary>
/// Stacks the fountain basin, its rim rings and the central plinth, then places four rim posts. It
/// records fountainTop, builds the effect and the crystal group, keeps the crystal in skyCrystal
/// and registers the fountain's interaction point.
/// </summary>
private void BuildFountain()
{
RingBoxes(0,0,9.2f,44,1.8f,0,1,C("f8f4ec"),true,false,-999,0,C("efe9dc"));
RingBoxes(0,0,9.2f,44,2.0f,1,0.16f,C("d9b75a"),false,false,-999,0);
for(float z=-8.5f;z<=8.5f;z+=1.7f)for(float x=-8.5f;x<=8.5f;x+=1.7f)
if(x*x+z*z<8.3f*8.3f)SB(x,0,z,1.7f,0.36f,1.7f,C("2f8a7a"));
RingBoxes(0,0,2.0f,16,1.6f,0f,3.2f,C("2f8a7a"),true,false,-999,0);
SB(0,0,0,3,3.2f,3,C("ece6d8"),true,false);
RingBoxes(0,0,4.2f,28,1.4f,3.2f,0.6f,C("f8f4ec"),false,false,-999,0);
SB(0,3.2f,0,7.2f,0.5f,7.2f,C("efe9dc"),false,false);
SB(0,3.8f,0,1.2f,3.2f,1.2f,C("ffe8a0"),false,false);
SB(0,7.0f,0,3.2f,0.4f,3.2f,C("d9b75a"),false,false);
SB(0,7.4f,0,2.6f,0.1f,2.6f,C("9ae6ff"),false,true);
// Odd k are skipped, so only four posts are placed, at 0°, 90°, 180° and 270° on the 9.2 rim.
for(int k=0;k<8;k++){if(k%2!=0)continue;float a=k*45*Mathf.Deg2Rad;float px=Mathf.Cos(a)*9.2f,pz=Mathf.Sin(a)*9.2f;
SB(px,1.0f,pz,1.4f,0.6f,1.4f,C(""));SB(px,1.6f,pz,0.8f,2.0f,0.6f,C("f8f4ec"));SB(px,3.6f,pz,0.6f,0.6f,0.6f,C("f8f4ec"));SB(px,2f,pz,1.8f,0.3f,0.3f,C("d9b75a"));}
fountainTop=new Vector3(0,SkyY+7.6f,0);
FountainFx.Build(skyRoot,new Vector3(0,SkyY,0));
// Always-lit crystal pillar (spins + glow) at the apex.
var crystal=VoxelFactory.Pivot(skyRoot,new Vector3(0,SkyY+15f,0),"EnergyCrystal");
var core=VoxelFactory.Pivot(crystal,Vector3.zero,"Core");
// The 45° yaw turns the two tall core cubes diagonally, and the squat third cube stays
// axis-aligned.
VoxelFactory.Cube(core,Vector3.zero,new Vector3(3.2f,6.5f,3.2f),C("63e6ff"),true,false,true,"v").transform.localRotation=Quaternion.Euler(0,45,0);
VoxelFactory.Cube(core,new Vector3(0,0,0),new Vector3(2.2f,8.4f,2.2f),C("ffd23f"),true,false,true,"v").transform.localRotation=Quaternion.Euler(0,45,0);
VoxelFactory.Cube(core,new Vector3(0,0,0),new Vector3(4.2f,3.0f,4.2f),C("8af0ff"),true,false,true,"v");
var cs=core.gameObject.AddComponent<Spinner>();cs.speed=new Vector3(0,25,0);cs.bobAmount=0.6f;cs.bobSpeed=0.8f;
var orbit=VoxelFactory.Pivot(crystal,Vector3.zero,"Orbit");
// Eight cubes sit on a 6.5 circle, and Sin(a*2) makes their height rise and fall twice per lap.
// For example, i=1 (45°) sits at +1.2 and i=2 (90°) at 0. Colours alternate with i's parity.
for(int i=0;i<8;i++){float a=i/8f*Mathf.PI*2;VoxelFactory.Cube(orbit,
new Vector3(Mathf.Cos(a)*6.5f,Mathf.Sin(a*2)*1.2f,Mathf.Sin(a)*6.5f),new Vector3(0.5f,1.1f,0.5f),(i%2==0?C("d9b75a"):C("ffe8a0")),true,false,true,"v").transform.localRotation=Quaternion.Euler(0,45,20);}
// The orbit's speed has the opposite sign to the core's (25) and the halo's (60), so neighbouring
// layers turn against each other.
orbit.gameObject.AddComponent<Spinner>().speed=new Vector3(0,-40,0);
var halo=VoxelFactory.Pivot(crystal,new Vector3(0,-4.5f,0),"Halo");
for(int i=0;i<24;i++){float a=i/24f*Mathf.PI*2;VoxelFactory.Cube(halo,new Vector3(Mathf.Cos(a)*4.0f,0,Mathf.Sin(a)*4.0f),new Vector3(0.4f,0.12f,0.4f),C("8af0ff"),true,false,true,"v");}
halo.gameObject.AddComponent<Spinner>().speed=new Vector3(0,60,0);
VoxelFactory.Cube(skyRoot,new Vector3(0,SkyY+10f,0),new Vector3(0.5f,5,0.5f),C("ffd23f"),true,false,true,"v");
// With worldPositionStays false, the new light keeps a local position of zero and so sits exactly
// at the crystal pivot, moving with it.
var lg=new GameObject("CrystalLight");lg.transform.SetParent(crystal,false);
var ll=lg.AddComponent<Light>();ll.type=LightType.Point;ll.color=C("8af0ff");ll.range=42f;ll.intensity=1.6f;
skyCrystal=crystal;
// The use point is at z=-10.5, just outside the 9.2 rim, and can be reached within 3.2.
interactables.Add(new Interactable{pos=new Vector3(0,SkyY,-10.5f),radius=3.2f,prompt="Fonte da Luz Eterna",use=OpenFountainDialog});
}
/// <summary>
/// Lays out the plaza around the fountain. It places 16 benches with seats and gardens at radius
/// 22.5, 8 lit columns at 15.5, pillar rows along each corridor, 8 trees at 34, and a bridge over
/// each corridor at 29.5.
/// </summary>
private void BuildPlazaRing()
{
// === RING PERIMETRAL (radius 22.5, open at the 4 cardinal paths) ===
for(int k=0;k<16;k++){
 // The 11.25° offset puts benches at 11.25°, 33.75° and so on, so none lands on a cardinal axis.
 float a=(k*22.5f+11.25f)*Mathf.Deg2Rad;float r=22.5f;
 float px=Mathf.Cos(a)*r,pz=Mathf.Sin(a)*r;
 // This is true when the bench lies within about 45° of the ±Z axis, so its long side runs along
 // X. For example, k=3 (78.75°, cos 0.195) is true, and k=0 (11.25°, cos 0.98) is false.
 bool xFace=Mathf.Abs(Mathf.Cos(a))<0.7f;
 SB(px,0,pz,xFace?2.6f:0.9f,0.5f,xFace?0.9f:2.6f,C(""));
 // The backrest is shifted 0.45 outward on the bench's radial axis, using the sign of pz or px.
 SB(px+(xFace?0:Mathf.Sign(px)*0.45f),0.5f,pz+(xFace?Mathf.Sign(pz)*0.45f:0),xFace?2.6f:0.2f,0.7f,xFace?0.2f:2.6f,C("d9b75a"));
 float yaw=Mathf.Atan2(-px,-pz)*Mathf.Rad2Deg;// face the fountain
 // The stored yaw comes from this axis snap. xFace benches get 180 if pz>0, else 0, and the others
 // get -90 if px>0, else 90.
 if(xFace)yaw=pz>0?180:0;else yaw=px>0?-90:90;
 seats.Add(new Seat{pos=new Vector3(px,SkyY,pz),yaw=yaw,label="Sentar no banco"});
 // garden patch outside the bench with a few flowers
 float q=26f;SB(Mathf.Cos(a)*q,0,Mathf.Sin(a)*q,2.4f,0.5f,2.4f,C("2f8a7a"),true,false);
 SB(Mathf.Cos(a)*q,0.5f,Mathf.Sin(a)*q,2f,0.35f,2f,C("7cc45f"));
 string[] fl={"ff8fc0","ffd23f","ffffff","b88aff"};
 // The two flowers use indices k%4 and (k+1)%4, so they always differ and the pattern shifts by
 // one per bench.
 SB(Mathf.Cos(a)*q+0.4f,0.85f,Mathf.Sin(a)*q,0.3f,0.3f,0.3f,C(fl[k%4]));
 SB(Mathf.Cos(a)*q-0.5f,0.85f,Mathf.Sin(a)*q+0.3f,0.3f,0.3f,0.3f,C(fl[(k+1)%4]));
}
// colonnade + brass rings interleaved between benches, with glow light on top
for(int k=0;k<8;k++){
 // At 22.5°+45°·k, each column falls midway in angle between two benches.
 float a=(k*45+22.5f)*Mathf.Deg2Rad;float r=15.5f;
 float px=Mathf.Cos(a)*r,pz=Mathf.Sin(a)*r;
 SB(px,0,pz,0.4f,3.6f,0.4f,C("d9b75a"),true,false);
 SB(px,3.6f,pz,0.7f,0.7f,0.7f,C(""),false,true);
 AddNightLight(new Vector3(px,SkyY+4,pz),C("d9b75a"),11f,1.3f);
}
// lit runs across all four corridors, so every other pillar actually placed gets a light. With 34
// pillars in all, 17 lights are added.
int lit=0;
foreach(var card in new[]{new Vector2(1,0),new Vector2(-1,0),new Vector2(0,1),new Vector2(0,-1)}){
 var perp=new Vector2(-card.y,card.x);
 // d takes 36, 49, 62, 75, 88 and 101, and 62 is skipped for the junction arch.
 for(float d=36f;d<108f;d+=13f){
  if(d>52f&&d<68f)continue;// arch gap at cardinal junctions
  for(int s=-1;s<=1;s+=2){
   // On the +Z corridor every d above 50 is skipped, leaving only d=36 and 49. That gives 4
   // pillars there against 10 on each other corridor.
   var p=card*d+perp*5.4f*s;if(card.y>0&&d>50f&&d<112f)continue;
   SB(p.x,0,p.y,0.35f,3.2f,0.35f,C("d9b75a"),true,false);
   SB(p.x,3.2f,p.y,0.9f,0.15f,0.9f,C("d9b75a"));
   SB(p.x,3.35f,p.y,0.55f,0.55f,0.55f,C("ffe8a0"),false,true);
   if((lit++&1)==0)AddNightLight(new Vector3(p.x,SkyY+3.6f,p.y),C("ffe0a0"),10f,1.2f);
  }}}
// Elven trees on the inner deck, between pillars
for(int k=0;k<8;k++){float a=(k*45+22.5f)*Mathf.Deg2Rad;
 ElvenTree(Mathf.Cos(a)*34f,Mathf.Sin(a)*34f,1.5f,k);}
// bridges across each cardinal path at radius 29.5
foreach(var card in new[]{new Vector2(1,0),new Vector2(-1,0),new Vector2(0,1),new Vector2(0,-1)}){
 var perp=new Vector2(-card.y,card.x);var center=card*29.5f;
 foreach(int s in new[]{-1,1}){var p=center+perp*4.6f*s;
  SB(p.x,0,p.y,1.2f,6.5f,1.2f,C("f8f4ec"),true,false);
  SB(p.x,6.5f,p.y,1.5f,0.4f,1.5f,C("d9b75a"),false,false);}
 // The lintel spans 10.4, which is the 9.2 gap between the posts plus one 1.2 post width, laid
 // across the corridor's axis.
 bool alongX=card.x!=0;SB(center.x,6.5f,center.y,alongX?1.2f:10.4f,1.0f,alongX?10.4f:1.2f,C("f8f4ec"),false,false);
 SB(center.x,7.5f,center.y,alongX?0.8f:6f,0.8f,alongX?6f:0.8f,C("d9b75a"),false,false);
 SB(center.x,8.3f,center.y,0.6f,0.6f,0.6f,C(""),false,true);
}}
/// <summary>
/// Gives a deterministic pseudo-random value in [0,1) from the seed and k: it mixes them with
/// multiplies and xor-shifts, relying on int wraparound, then keeps the low 24 bits and divides by
/// 2^24. Equal inputs always give equal values.
/// </summary>
private static float SkyHash(int seed,int k){int h=seed*73856093^k*19349663^unchecked((int)0x9E3779B9);h=(h^(int)((uint)h>>13))*1540483477;return(((h^(int)((uint)h>>15))&0xFFFFFF))/(float)0x1000000;}
/// <summary>
/// Color is a struct, so only the returned copy gets alpha 0.42.
/// </summary>
private static Color Leafy(Color c){c.a=0.42f;return c;}
/// <summary>
/// Builds a tree from hash-driven choices, so the same seed and scale always give the same tree. It
/// adds roots, a three-part trunk, 3 or 4 arms, stacked canopies, and optional lanterns whose
/// average colour feeds one larger glow.
/// </summary>
private void ElvenTree(float x,float z,float s,int seed,bool fade=true)
{
Color trunk=C("f0eee8");trunk.a=0.8f;Color trunkS=C("dedad2");trunkS.a=0.8f;Color brass=C("d9b75a");
string[][] pal={new[]{"6fc49a","8fd6b0","c8f0d8"},new[]{"e0b850","f0d880","fff0b8"},new[]{"f0a0c8","ffc8e0","ffe8f2"},new[]{"7ab8e0","a8d8f6","e0f4ff"},
new[]{"3f8a4a","5aa85a","8fd070"},new[]{"c86a3a","e89a4a","f6c870"},new[]{"9a7ad0","b8a0e8","e0d0ff"},new[]{"d8d8e8","f0f0f8","ffffff"},new[]{"4a9a8a","6ac0a8","a8e8d0"}};
// Each tree samples its own palette plus a hue/value jitter,
// so the groves aren't uniform.
var ca=pal[(int)(SkyHash(seed,77)*pal.Length)%pal.Length];
// hueJ falls in [-0.5,0.5) and valJ in [0.88,1.08).
float hueJ=SkyHash(seed,78)-0.5f;
float valJ=0.88f+SkyHash(seed,79)*0.2f;
// Scales a shade by valJ plus its own ±0.06 jitter, raises red and lowers blue by hueJ, and forces
// alpha to 1. For example, hueJ 0.25 adds 0.02 to red and takes 0.015 from blue.
Color Tw(string b,int i){Color c=C(b)*(valJ+(SkyHash(seed,90+i)-0.5f)*0.12f);c.r+=hueJ*0.08f;c.b-=hueJ*0.06f;c.a=1f;return c;}
Color a=Tw(ca[0],0),bb=Tw(ca[1],1),c=Tw(ca[2],2);
// trunkH is in [4.2,5.8)·s. For the plaza's s=1.5 that is 6.3 to 8.7.
float trunkH=(4.2f+SkyHash(seed,1)*1.6f)*s;
foreach(var card in new[]{new Vector2(1,0),new Vector2(-1,0),new Vector2(0,1),new Vector2(0,-1)})
 SB(x+card.x*0.7f*s,0,z+card.y*0.7f*s,(card.x!=0?0.9f*s:0.5f*s),0.45f*s,(card.y!=0?0.9f*s:0.5f*s),trunkS,false,false);
// The three segments are 0.35, 0.35 and 0.32 of trunkH and taper from 1.2s to 0.8s wide.
SB(x,0,z,1.2f*s,trunkH*0.35f,1.2f*s,trunk,true,false);
SB(x,trunkH*0.35f,z,1.0f*s,trunkH*0.35f,1.0f*s,trunk,true,false);
SB(x,trunkH*0.7f,z,0.8f*s,trunkH*0.32f,0.8f*s,trunk,true,false);
SB(x,trunkH*0.33f,z,1.26f*s,0.18f*s,1.26f*s,brass,false,false);// brass girdle band (detail)
var instances=new System.Collections.Generic.List<Vector3>();
// (int)(hash*2) is 0 or 1, so a tree gets 3 or 4 arms.
int arms=3+(int)(SkyHash(seed,2)*2);
for(int k=0;k<arms;k++){
 // Arms are spaced evenly around the trunk, each jittered by up to a fifth of a turn.
 float ang=((k/(float)arms)+SkyHash(seed,10+k)*0.2f)*Mathf.PI*2;
 var dir=new Vector2(Mathf.Cos(ang),Mathf.Sin(ang));
 float y0=trunkH*(0.6f+SkyHash(seed,20+k)*0.3f);
 for(int i=1;i<=3;i++){var p=new Vector2(x,z)+dir*i*0.75f*s;SB(p.x,y0+i*0.35f*s,p.y,0.45f*s,0.45f*s,0.45f*s,trunkS,false,false);}
 // The tip is recorded at 2.6s out, past the last segment at 2.25s, and 1.2s above the arm's start
 // height.
 var tip=new Vector2(x,z)+dir*2.6f*s;
 float armTipY=y0+1.2f*s;
 instances.Add(new Vector3(tip.x,armTipY,tip.y));
}
// canopyTarget is non-null only from here until it is reset after the lanterns. With fade false it
// is not assigned, and every call ends by clearing it to null.
if(fade){canopyTarget=new System.Collections.Generic.List<WorldGen.Box>();canopyLists.Add(canopyTarget);}
int lanterns=0;Color lsum=Color.black;
SB(x,trunkH-0.2f*s,z,4.6f*s,0.9f*s,4.6f*s,Leafy(Color.Lerp(a,Color.black,0.12f)));
SB(x,trunkH+0.7f*s,z,5.4f*s,1.3f*s,5.4f*s,Leafy(a));
SB(x+0.3f*s,trunkH+2.0f*s,z-0.2f*s,4.2f*s,1.2f*s,4.2f*s,Leafy(bb));
SB(x-0.2f*s,trunkH+3.2f*s,z+0.2f*s,2.8f*s,1.0f*s,2.8f*s,Leafy(bb));
SB(x,trunkH+4.2f*s,z,1.6f*s,0.8f*s,1.6f*s,Leafy(c));
// Each arm tip gets a clump of radius [1.4,2.6)·s, blended between the first two shades.
for(int k=0;k<instances.Count;k++){var p=instances[k];float r=(1.4f+SkyHash(seed,30+k)*1.2f)*s;var leaf2=Color.Lerp(a,bb,SkyHash(seed,50+k));
 SB(p.x,p.y-0.3f*s,p.z,r,r*0.55f,r,Leafy(Color.Lerp(leaf2,Color.black,0.10f))); // darker base
 SB(p.x,p.y+r*0.25f,p.z,r*0.8f,r*0.5f,r*0.8f,Leafy(Color.Lerp(bb,c,SkyHash(seed,60+k))));
 // Roughly 55% of arm tips get a hanging rod and a lantern, whose colour alternates with k's
 // parity.
 if(SkyHash(seed,40+k)<0.55f){SB(p.x,p.y-0.9f*s,p.z,0.06f,0.6f*s,0.06f,brass,false,false);
 var lc=C(k%2==0?"ffe8a0":"bff6ff");
 SB(p.x,p.y-1.25f*s,p.z,0.32f,0.38f,0.32f,lc,false,true);
 // The 0.19 is half the 0.38 lantern height, and SkyY is added to turn the position into a world
 // height.
 var lp=new Vector3(p.x,SkyY+p.y-1.25f*s+0.19f,p.z);
 AddNightGlow(lp,lc,4f,0,false,1.4f,0f,null,0,0.85f,0.55f);
 lanterns++;lsum+=lc;}}
canopyTarget=null;
// Averaging needs at least one lantern, so trees with none get no shared glow and avoid a divide
// by zero.
if(lanterns>0){var col=lsum/lanterns;AddNightGlow(new Vector3(x,SkyY+trunkH*0.8f,z),col,8f*Mathf.Max(0.8f,s),0.75f,true,0,7.5f*s,new Vector3(x,SkyY,z),0,0,0.42f);}
}
/// <summary>
/// Builds a square, stepped-roof building of 7s by 7s with walls 4.2s high. It adds corner piers,
/// eave trim, a spire, lit rail posts on every face, and an entrance with a door on the face toward
/// the plaza centre.
/// </summary>
private void ElvenHouse(float x,float z,float s,Color roof)
{
float w=7*s,d=7*s,wh=4.2f*s;
Color wall=C("f8f4ec"),wallS=C("ece6d8"),stone=C("e2dacb"),brass=C("d9b75a"),lantern=C("ffe8a0");
// The base slab margins of 1.8 and 1 are not scaled by s.
SB(x,0,z,w+1.8f,0.2f,d+1.8f,stone,true,false);SB(x,0.2f,z,w+1,0.25f,d+1,wallS,true,false);
float y0=0.45f;
SB(x,y0,z,w,wh,d,wall,true,false);
SB(x,y0,z,w+0.3f,0.45f,d+0.3f,stone,false,false);
SB(x,y0+wh*0.62f,z,w+0.14f,0.16f,d+0.14f,brass,false,false);
// piers at the 4 corners (load-bearing, distinctly thicker than decorative columns)
var pos=new[]{new Vector2(-1,-1),new Vector2(1,-1),new Vector2(-1,1),new Vector2(1,1)};
Color pierCol=wallS;
foreach(var q in pos)
{
 var c=new Vector2(x+q.x*(w/2),z+q.y*(d/2));
 SB(c.x,y0,c.y,0.8f,wh,0.8f,pierCol,true,false);
 // support brackets top/bottom
 SB(c.x,y0,c.y,1f,0.35f,1f,stone);SB(c.x,y0+wh-0.35f,c.y,1.05f,0.35f,1.05f,stone);
}
float roofY=y0+wh;
// eave fascia + brass edges + decorative risers
SB(x,roofY-0.3f,z,w+0.5f,0.3f,d+0.5f,stone);
// Small trim boxes repeat every 0.6 along both X-facing eaves, 11 per side for w=7, and the next
// loop does the Z-facing ones.
for(float ex=-w/2+0.4f;ex<=w/2-0.3f;ex+=0.6f){SB(x+ex,roofY-0.52f,z-d/2-0.2f,0.28f,0.22f,0.22f,wallS);SB(x+ex,roofY-0.52f,z+d/2+0.2f,0.28f,0.22f,0.22f,wallS);}
for(float ez=-d/2+0.4f;ez<=d/2-0.3f;ez+=0.6f){SB(x-w/2-0.2f,roofY-0.52f,z+ez,0.22f,0.22f,0.28f,wallS);SB(x+w/2+0.2f,roofY-0.52f,z+ez,0.22f,0.22f,0.28f,wallS);}
// shallow deck above the stone fascia
SB(x,y0+wh,z,w+1,0.22f,d+1,wallS,false,false);
float y1=y0+wh+0.22f;
SB(x,y1,z,w+1.6f,0.18f,d+1.6f,Color.Lerp(roof,Color.black,0.25f));
// stepped roof: the overhang falls off sharply then tapers to a small shoulder under the pyramid.
float[] steps={1.2f,0.2f,-1.2f,-2.6f,-4.0f};
for(int i=0;i<steps.Length;i++)
{
 // Any step narrower than 0.8 would end the roof early. w+steps·s is at least 3s, so this only
 // happens when s is below about 0.27.
 float sw=w+steps[i]*s;if(sw<0.8f)break;
 SB(x,y1+0.18f+i*0.6f*s,z,sw,0.6f*s,d+steps[i]*s,i%2==0?roof:Color.Lerp(roof,Color.white,0.15f));
 SB(x,y1+0.18f+i*0.6f*s,z,sw+0.1f,0.08f,d+steps[i]*s+0.1f,brass);
}
// The five steps rise 0.6s each, so the spire starts at y1+3.0s, where the top step ends.
SB(x,y1+3.0f*s,z,0.4f,2.2f*s,0.4f,brass);
SB(x,y1+3.0f*s+2.2f*s,z,0.5f,0.5f,0.5f,C(""),false,true);// unified crystal tip
// rail posts on all four outer faces; the face toward the fountain also gets an entrance.
var viewNorth=new Vector2(-x,-z);bool aX=Mathf.Abs(viewNorth.x)>Mathf.Abs(viewNorth.y);
float nSide=aX?Mathf.Sign(viewNorth.x):Mathf.Sign(viewNorth.y);
for(int side=0;side<4;side++)
{
 // sides 0/1 face along X at fixed ±PX; sides 2/3 face along Z at fixed PZ.
 bool alongX=side<2;float sgn=(side%2==0)?1f:-1f;
 // Mathf.Sign returns 1 for 0, so exactly one of the four sides always matches.
 bool nearer=alongX==aX&&sgn==nSide;// closer to the fountain → extra girth
 float half=alongX?w/2f:d/2f;
 // Maps face-local coordinates into world space: u runs along the face, v is height and o is
 // outward from the wall. On X faces it swaps the u and o sizes onto Z and X.
 System.Action<float,float,float,float,float,float,Color,bool> at=(u,v,o,su,sv,so,col,gl)=>{
  if(alongX)SB(x+sgn*(half+o),v,z+u,so,sv,su,col,false,gl);
  else SB(x+u,v,z+sgn*(half+o),su,sv,so,col,false,gl);
 };
 float terr=y0+1.2f*s;
 var along=alongX?new Vector3(sgn,0,0):new Vector3(0,0,sgn);
 // On the entrance side the posts spread to ±2.1s, leaving room for the door at u=0 and its jambs
 // at ±1.
 foreach(float pu in nearer?new[]{-2.1f*s,2.1f*s}:new[]{-1.6f*s,1.6f*s})
 {
  at(pu,terr,0.04f,1.0f,1.3f,0.12f,lantern,true);
  Vector3 post=new Vector3(alongX?x+sgn*(half+0.12f):x+pu,SkyY+terr+0.65f,alongX?z+pu:z+sgn*(half+0.12f));
  // The glow's position adds SkyY, and its second point lies 1.9 outward from the post along the
  // face normal.
  AddNightGlow(post,C(""),6f,0,false,1.9f,3.8f,post+along*1.9f,0.12f,0.5f,0.5f);
  at(pu,terr,0.0f,0.16f,1.3f,0.3f,stone,false);
  at(pu-0.62f,terr,0.1f,0.22f,1.3f,0.26f,stone,false);
  at(pu+0.62f,terr,0.1f,0.22f,1.3f,0.26f,stone,false);
  at(pu,terr-0.18f,0.16f,1.6f,0.18f,0.38f,wallS,false);
  at(pu,terr+1.3f,0.12f,1.55f,0.22f,0.32f,stone,false);
  at(pu,terr+1.52f,0.14f,1.2f,0.16f,0.3f,brass,false);
  at(pu,terr-0.42f,0.22f,1.1f,0.24f,0.3f,C(""),false);
  at(pu,terr-0.18f+0,0.3f,0.9f,0.14f,0.18f,C(""),false);
 }
 if(nearer)
 {
  // The entrance glow is placed 1.6 out from the wall at door height, y0+2.6.
  Vector3 dock=new Vector3(alongX?x+sgn*(half+1.6f):x,SkyY+y0+2.6f,alongX?z:z+sgn*(half+1.6f));
  AddNightGlow(dock,C(""),8f,0.9f,true,0,0,null,0.08f,0.7f,0.55f);
  at(0,y0,0.06f,1.5f,2.5f,0.16f,C("8a6040"),false);
  at(0,y0+1.2f,0.16f,0.12f,0.12f,0.08f,brass,false);
  at(-1,y0,0.18f,0.4f,2.8f,0.4f,wallS,false);at(1,y0,0.18f,0.4f,2.8f,0.4f,wallS,false);
  at(0,y0+2.8f,0.2f,2.6f,0.25f,0.5f,stone,false);at(0,y0+3.05f,0.2f,1.9f,0.25f,0.46f,wallS,false);
  at(0,y0+3.3f,0.2f,1.1f,0.25f,0.42f,stone,false);at(0,y0+3.55f,0.2f,0.4f,0.25f,0.38f,brass,false);// topped by brass spindle
  at(0,0.2f,0.75f,2.4f,0.25f,1.0f,wallS,false);at(0,0f,1.2f,2.8f,0.2f,1.2f,stone,false);
 }
}
}
/// <summary>
/// Places up to 16 buildings and 95 trees at random, drawing from srng and checking the reserved
/// areas, then adds planter trees along the corridors. Buildings are placed first, so trees avoid
/// them, and changing the order of the draws changes the whole layout.
/// </summary>
private void BuildSkyTreesAndHouses()
{
string[] roofs={"2f8a7a","3d8fb5","4aa88a","d9b75a","7a6ab8"};
int placedH=0;
// The loop tries up to 600 random spots at radius 70–108. Each building reserves 7s, and roof
// colours cycle through the five entries.
for(int a=0;a<600&&placedH<16;a++)
{
 float ang=(float)srng.NextDouble()*Mathf.PI*2,r=70f+(float)srng.NextDouble()*38f;
 float hx=Mathf.Cos(ang)*r,hz=Mathf.Sin(ang)*r;
 if(IsReserved(hx,hz,6f))continue;
 float s=0.9f+(float)srng.NextDouble()*0.35f;
 ElvenHouse(hx,hz,s,C(roofs[placedH%roofs.Length]));
 Reserve(hx,hz,7f*s);placedH++;
}
int placedT=0;
for(int a=0;a<2500&&placedT<95;a++)
{
 float ang=(float)srng.NextDouble()*Mathf.PI*2,r=33f+(float)srng.NextDouble()*80f;
 float tx=Mathf.Cos(ang)*r,tz=Mathf.Sin(ang)*r;
 if(IsReserved(tx,tz,1.5f))continue;
 // In about 15% of trees the scale range widens from 0.7–1.5 to 0.7–2.0.
 float s=0.7f+(float)srng.NextDouble()*(srng.NextDouble()<0.15?1.3f:0.8f);
 // The seed comes from the placement index, so a tree's look depends on how many trees came before
 // it, not on where it stands.
 ElvenTree(tx,tz,s,placedT*7+3);
 Reserve(tx,tz,3.2f*s);placedT++;
}
// Planters with small trees along the cardinal corridors.
for(float d=34f;d<112f;d+=9f)
foreach(var card in new[]{new Vector2(1,0),new Vector2(-1,0),new Vector2(0,1),new Vector2(0,-1)})
{
 var perp=new Vector2(-card.y,card.x);
 for(int s=-1;s<=1;s+=2)
 {
  var p=card*d+perp*7.2f*s;
  if(d>54f&&d<66f)continue;// keep the junction clear
  // Planters scan reserved directly but never reserve space themselves, so they only avoid
  // buildings and scattered trees, not each other.
  bool banned=false;foreach(var kv in reserved)if(Vector2.Distance(kv.Key,p)<kv.Value){banned=true;break;}
  if(banned)continue;
  SB(p.x,0,p.y,1.6f,0.4f,1.6f,C("2f8a7a"),true,false);
  ElvenTree(p.x,p.y,0.75f,(int)d+s); // small grove tree at the garden nodes, clear of the corridor line
 }
}
}
/// <summary>
/// Places 9 islets 40° apart from 10°, at radius 395, 409 or 423 with size 5, 7 or 9 by i%3, and
/// base height -6, -1, 4 or 9 by i%4. Each is a stack of four narrowing layers topped by
/// ElvenTreeDeco, and every third islet gets an extra glowing cube.
/// </summary>
private void BuildFloatingIslets()
{
 // Distant floating islets beyond the capital, anchored low in the grey-cloud sea.
 for(int i=0;i<9;i++){float a=(i*40+10)*Mathf.Deg2Rad;
  float rr=395+(i%3)*14;float ix=Mathf.Cos(a)*rr,iz=Mathf.Sin(a)*rr;
  float iy=-6+(i%4)*5;float s=5+(i%3)*2;
  SB(ix,iy,iz,s*2,1.2f,s*2,C("9ccf86"));
  SB(ix,iy-3,iz,s*1.6f,3,s*1.6f,C("c9c0ae"));
  SB(ix,iy-6,iz,s,3,s,C("a89e8a"));
  SB(ix,iy-8.5f,iz,s*0.4f,2.5f,s*0.4f,C("d9b75a"));
  ElvenTreeDeco(ix,iy+1.2f,iz,0.8f+(i%2)*0.3f,i);
  if(i%3==0)SB(ix+s*0.5f,iy+1.2f,iz,0.8f,1.6f,0.8f,C("63e6ff"),false,true);
 }
}
}
}
