/*
 * Builds procedural meshes for campsite structures by issuing primitive calls on a MeshKit, where
 * each Set call picks the material and colour for the primitives that follow it. Push and Pop nest
 * transforms, and each Push is matched by a Pop so later parts are placed as before. Builders that
 * take a StructModel also record signs, lights and a height on it. The wind turbine also builds a
 * second, separately committed blade mesh with its own pivot, axis and speed. Random placement
 * comes from the Rng passed in, and a dictionary stores finished models per key.
 */
using System.Collections.Generic;
using Godot;
using CampingManager.Core;
using CampingManager.Sim;
using static Godot.Mathf;

namespace CampingManager.View;

/// <summary>STRUCTURE CATALOG and its meshes: EVERY building has shape enough to be
/// RECOGNISED at a glance.</summary>
public sealed class StructModel { public ArrayMesh Mesh;      public Vector3? Fire, Smoke, Fountain; public Rect2? Pool; public TreeKind? Tree;
    /// <summary>
    /// WindTurbine fills Spin with the blade mesh, sets SpinPivot on the nacelle front and sets
    /// SpinSpeed to 1. Meadow and Flamingos never touch a model.
    /// </summary>
    public ArrayMesh Spin; public Vector3 SpinPivot; public float SpinSpeed;
    public readonly List<SignSpot> Signs = new(); public readonly List<LightSpot> Lights = new();
    /// <summary>
    /// Default height of 3 applies unless a builder overrides it; WindTurbine sets 16.5 and
    /// Beehives sets 1.9.
    /// </summary>
    public float Height = 3f;
    /// <summary>
    /// SpinAxis defaults to Up, so the turbine switches it to Back to turn its rotor in a vertical
    /// plane.
    /// </summary>
    public readonly List<Vector3> Show = new(); public Vector3 SpinAxis = Vector3.Up; public Basis SpinBasis = Basis.Identity; }

public static partial class StructureModels
{
    static readonly Color White=new(0.93f,0.92f,0.88f), Anthracite=new(0.2f,0.21f,0.23f), Concrete=new(0.62f,0.61f,0.58f),
        DarkWood=new(0.36f,0.24f,0.15f), MidWood=new(0.58f,0.42f,0.27f), Hedge1=new(0.27f,0.42f,0.2f);
    static readonly Color[] Pastel={new(0.98f,0.72f,0.78f),new(0.68f,0.88f,0.8f),new(0.98f,0.9f,0.62f),new(0.72f,0.8f,0.96f)};
    /// <summary>
    /// Corner plus size: spans x from -5.3 to 5.3 and the second axis from 0.5 to 4.7, centred on
    /// zero in x.
    /// </summary>
    public static readonly Rect2 SlideBasin=new(-5.3f,0.5f,10.6f,4.2f);

    /// <summary>
    /// Stacks the foundation, a tapering tower, a green base band, the nacelle, a door and a small
    /// red box with a sign, then adds the rotor as a separate mesh.
    /// </summary>
    static void WindTurbine(MeshKit k,StructModel m)
    {
        k.Set(Mat.Plaster,Concrete);
        k.Cyl(new(0f,0f,0f),new(0f,0.25f,0f),1.1f,1.0f,16);
        k.Set(Mat.Paint,White); k.Cyl(new(0f,0.25f,0f),new(0f,11.2f,0f),0.36f,0.2f,14);
        // The band's radii sit just outside the tower's. With a linear taper from 0.36 at y 0.25
        // to 0.2 at y 11.2, the tower radius at y 1.6 is about 0.340, below the band's 0.345, so
        // the band shows all the way up.
        k.Set(Mat.Paint,new Color(0.25f,0.55f,0.3f)); k.Cyl(new(0f,0.25f,0f),new(0f,1.6f,0f),0.37f,0.345f,14,false,false);
        k.Set(Mat.Paint,White); k.Sphere(new(0f,11.5f,-0.3f),new(0.42f,0.4f,1f),12,7);
        // Door depth centre of 0.355 puts it at the tower surface, whose radius near y 1 is about
        // 0.35.
        k.Set(Mat.Metal,Anthracite); k.Box(new(0f,1f,0.355f),new(0.36f,1.2f,0.025f));
        k.Set(Mat.Paint,new(0.85f,0.15f,0.12f)); k.Box(new(1f,0.5f,0.9f),new(0.4f,0.6f,0.25f));
        k.Set(Mat.Matte,new(1f,0.9f,0.5f)); k.Box(new(1f,0.68f,1.05f),new(0.06f,0.06f,0.01f));
        Board(k,m,new(1f,0.43f,1.04f),0f,0.3f,0.16f,new(0.85f,0.85f,0.82f),Loc.N("wind in\nmoney out"),0.0006f,new(0.1f,0.1f,0.1f));
        // aviation light: red lamp on the nacelle.
        m.Lights.Add(new LightSpot{Pos=new(0f,12.1f,-0.3f),Color=new(1f,0.2f,0.15f),Range=5f,Energy=1.2f});
        // spinning blades as one mesh about the nacelle
        var blade=new MeshKit(); blade.Set(Mat.Paint,White); blade.Sphere(new Vector3(0f,0f,0f),new Vector3(0.36f,0.36f,0.5f),12,7);
        // Three blades at b*Tau/3, that is 0, 120 and 240 degrees about the rotor axis. The inner
        // Push pitches each blade by 0.22 rad about Up. The two Pops undo both transforms in
        // reverse order before the next blade.
        for(int b=0;b<3;b++){blade.Push(new Transform3D(new Basis(Vector3.Back,b*Tau/3f),Vector3.Zero));blade.Push(new Transform3D(new Basis(Vector3.Up,0.22f),Vector3.Zero));
            // Each blade narrows outward in three segments, 0.24 wide at the root, then 0.19, then
            // 0.1, reaching 4.7 from the hub before the red tip.
            blade.Set(Mat.Paint,White);blade.BoxMinMax(new Vector3(-0.12f,0.2f,-0.03f),new Vector3(0.12f,2.2f,0.03f)); // core->outer
            blade.BoxMinMax(new Vector3(-0.09f,2.2f,-0.025f),new Vector3(0.1f,3.8f,0.025f));
            blade.BoxMinMax(new Vector3(-0.05f,3.8f,-0.02f),new Vector3(0.05f,4.7f,0.02f));
            blade.Set(Mat.Paint,new Color(0.85f,0.15f,0.12f));blade.BoxMinMax(new Vector3(-0.05f,4.7f,-0.02f),new Vector3(0.05f,5f,0.02f)); // red tip
            blade.Pop();blade.Pop();}
        // Pivot z of 0.85 lies ahead of the nacelle sphere, centred at z -0.3 with a depth radius
        // of 1, so the hub clears it.
        m.Spin=blade.Commit();m.SpinPivot=new Vector3(0f,11.5f,0.85f);m.SpinAxis=Vector3.Back;m.SpinSpeed=1.0f;
        // Hub height 11.5 plus blade length 5 gives 16.5.
        m.Height=16.5f;
    }
    /// <summary>Beehives with a honey stand beside them.</summary>
    static void Beehives(MeshKit k,StructModel m,Rng r)
    {var bodyCol=new[]{new Color(0.95f,0.93f,0.85f),new Color(0.95f,0.8f,0.3f),new Color(0.7f,0.82f,0.9f)};
        // Hives stand at x -2.1, -0.85 and 0.4; the middle one is set back 0.25 to z -0.75.
        for(int h=0;h<3;h++){float xb=-2.1f+h*1.25f,zb=-0.5f+(h==1?-0.25f:0f);
            k.Set(Mat.Wood,DarkWood);
            foreach(var (dx,dz) in new[]{(-0.25f,-0.25f),(0.25f,-0.25f),(-0.25f,0.25f),(0.25f,0.25f)})k.Box(new Vector3(xb+dx,0.18f,zb+dz),new Vector3(0.07f,0.36f,0.07f));
            // Gives 3, 2 and 3 boxes for hives 0, 1 and 2.
            int boxes=2+(h+1)%2;
            for(int i=0;i<boxes;i++){k.Set(Mat.Paint,i%2==0?bodyCol[h]:bodyCol[h].Darkened(0.08f));k.Box(new Vector3(xb,0.52f+i*0.33f,zb),new Vector3(0.66f,0.31f,0.66f));}
            // Top is 0.37 plus 0.33 per box, for example 1.36 for three boxes, and the steel lid
            // is centred just above it.
            float top=0.37f+boxes*0.33f; k.Set(Mat.Metal,Steel); k.Box(new Vector3(xb,top+0.05f,zb),new Vector3(0.76f,0.08f,0.76f));
            k.Set(Mat.Matte,new Color(0.1f,0.08f,0.06f));k.Box(new Vector3(xb,0.4f,zb+0.335f),new Vector3(0.3f,0.03f,0.01f)); // entrance
            k.Set(Mat.Wood,MidWood);k.Box(new Vector3(xb,0.37f,zb+0.42f),new Vector3(0.5f,0.02f,0.18f)); // landing board
        }
        // a few bees hovering
        for(int i=0;i<14;i++){k.Set(Mat.Matte,i%3==0?new Color(0.12f,0.1f,0.08f):new Color(0.95f,0.75f,0.1f));
            // Fourteen bees scattered over the hive area; every third one, five in all, is dark.
            k.Sphere(new Vector3(r.Range(-2.6f,0.9f),r.Range(0.5f,1.8f),r.Range(-0.9f,0.6f)),new Vector3(0.025f,0.02f,0.035f),5,3);}
        // the honey stand beside them: table, jars and honesty box
        k.Set(Mat.Wood,MidWood);
        // Table top spans y 0.7 to 0.76; the 0.7-tall legs centred at 0.35 reach its underside.
        k.BoxMinMax(new Vector3(1.5f,0.7f,-0.2f),new Vector3(2.7f,0.76f,0.5f));
        foreach(var (px,pz) in new[]{(1.58f,-0.12f),(2.62f,-0.12f),(1.58f,0.42f),(2.62f,0.42f)})k.Box(new Vector3(px,0.35f,pz),new Vector3(0.06f,0.7f,0.06f));
        // Five jars stand on the table top at x 1.7 to 2.5, alternating between z 0.1 and 0.25,
        // each with a slightly wider lid ring on top.
        for(int i=0;i<5;i++){k.Set(Mat.Glass,new Color(0.9f,0.6f,0.1f));k.Cyl(new Vector3(1.7f+i*0.2f,0.76f,0.1f+i%2*0.15f),new Vector3(1.7f+i*0.2f,0.92f,0.1f+i%2*0.15f),0.06f,0.06f,8);
            k.Set(Mat.Metal,Brass);k.Cyl(new Vector3(1.7f+i*0.2f,0.92f,0.1f+i%2*0.15f),new Vector3(1.7f+i*0.2f,0.95f,0.1f+i%2*0.15f),0.065f,0.065f,8);}
        k.Set(Mat.Metal,Anthracite); k.Box(new Vector3(2.5f,0.83f,-0.05f),new Vector3(0.18f,0.12f,0.14f));
        PostSign(k,m,new Vector3(2.1f,0,-0.5f),0,1.1f,0.5f,1.6f,new(0.95f,0.8f,0.3f),Loc.N("HONEY\nhonesty box\n(the bees are watching)"),0.0016f,new(0.2f,0.12f,0.05f));
        m.Height=1.9f;
    }

    static readonly Color[] Cladding={new(0.52f,0.34f,0.21f),new(0.47f,0.56f,0.47f),new(0.9f,0.88f,0.82f),new(0.78f,0.63f,0.4f)};
    static readonly Color[] RoofCols={new(0.45f,0.2f,0.15f),new(0.24f,0.25f,0.27f),new(0.36f,0.3f,0.26f),new(0.3f,0.36f,0.3f)};
    static readonly Color[] Render={new(0.93f,0.92f,0.88f),new(0.93f,0.88f,0.7f),new(0.78f,0.86f,0.9f),new(0.86f,0.8f,0.7f)};
    static readonly Color[] Bright={new(0.95f,0.74f,0.18f),new(0.18f,0.58f,0.58f),new(0.8f,0.22f,0.18f),new(0.22f,0.4f,0.75f)};
    static readonly Color[] Fly={new(0.55f,0.5f,0.36f),new(0.42f,0.45f,0.3f),new(0.75f,0.68f,0.5f),new(0.62f,0.38f,0.26f)};
    static readonly Color Brass=new(0.72f,0.55f,0.22f), Copper=new(0.78f,0.45f,0.22f), Steel=new(0.62f,0.64f,0.67f), Brick=new(0.62f,0.3f,0.22f);

    /// <summary>
    /// Plants 26 grass tufts, each topped by a small flower cluster. variant shifts which colour
    /// each tuft gets, so i 0 with variant 2 uses flowers[2].
    /// </summary>
    static void Meadow(MeshKit k,Rng r,int variant)
    {
        var flowers=new[]{new Color(0.88f,0.15f,0.12f),new Color(0.3f,0.45f,0.9f),new Color(0.98f,0.95f,0.9f),new Color(0.95f,0.8f,0.2f),new Color(0.75f,0.4f,0.8f),new Color(0.95f,0.5f,0.65f)};
        var grass=new Color(0.36f,0.52f,0.22f);
        for(int i=0;i<26;i++)
        {
            var at=new Vector3(r.Range(-1.35f,1.35f),0.12f,r.Range(-1.35f,1.35f));
            k.Set(Mat.Leaves,grass);
            // Three grass cards per tuft, each with a shaded grass colour from Shade.
            for(int j=0;j<3;j++)TreeFactory.Card(k,r,at+new Vector3(r.Range(-0.15f,0.15f),r.Range(0f,0.12f),r.Range(-0.15f,0.15f)),0.34f,at,new Vector3(0.3f,0.3f,0.3f),Shade(grass,r,0.15f),0.2f);
            // flower cluster on top
            k.Set(Mat.Matte,flowers[(i+variant)%flowers.Length]);
            // Cluster size cycles 2, 3, 4 with i.
            int n=2+i%3;for(int j=0;j<n;j++){var t=at+new Vector3(r.Range(-0.22f,0.22f),r.Range(0.18f,0.42f),r.Range(-0.22f,0.22f));k.Sphere(t,new Vector3(0.055f,0.035f,0.055f),6,3);}
        }
    }

    static void Flamingos(MeshKit k,Rng r)
    {
        // three garden flamingos on wire legs
        foreach(var (x,z,a,h)in new[]{(-0.6f,-0.3f,0.4f,0.62f),(0.5f,0.1f,-0.7f,0.7f),(-0.05f,0.75f,2.4f,0.55f)})
        {
            // Each bird gets its own transform with up to 0.1 position jitter and 0.3 heading
            // jitter, undone by the Pop at the end of the loop body.
            k.Push(new Vector3(x+r.Range(-0.1f,0.1f),0f,z+r.Range(-0.1f,0.1f)),a+r.Range(-0.3f,0.3f));
            k.Set(Mat.Metal,new Color(0.25f,0.25f,0.25f));
            k.Cyl(new Vector3(-0.05f,0,0),new Vector3(-0.04f,h,0),0.008f,0.008f,4);k.Cyl(new Vector3(0.05f,0,0),new Vector3(0.04f,h,0),0.008f,0.008f,4);
            k.Set(Mat.Plastic,new Color(0.98f,0.45f,0.6f));
            k.Sphere(new Vector3(0,h+0.1f,0),new Vector3(0.11f,0.12f,0.22f),10,6);
            k.Sphere(new Vector3(0,h+0.14f,-0.2f),new Vector3(0.05f,0.07f,0.1f),6,4);
            // Neck rises forward to z 0.26, then bends back to the head at z 0.16-0.18; the tail
            // sphere sits at z -0.2.
            k.Cyl(new Vector3(0,h+0.14f,0.16f),new Vector3(0,h+0.36f,0.26f),0.035f,0.028f,6);
            k.Cyl(new Vector3(0,h+0.36f,0.26f),new Vector3(0,h+0.52f,0.16f),0.028f,0.025f,6);
            k.Sphere(new Vector3(0,h+0.54f,0.18f),new Vector3(0.045f,0.045f,0.06f),6,4);
            k.Set(Mat.Plastic,new Color(0.1f,0.1f,0.1f));k.Cyl(new Vector3(0,h+0.53f,0.22f),new Vector3(0,h+0.46f,0.3f),0.022f,0.008f,5);k.Pop();
        }
    }

    /// <summary>
    /// Maps a BuildKind plus two integers to a finished StructModel.
    /// </summary>
    static readonly Dictionary<(BuildKind,int,int),StructModel> Cache=new();
}
