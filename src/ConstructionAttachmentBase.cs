/*
 * Base component for build attachments that exposes attachment points, validation, cost and
 * identifier settings through getters, and can copy some of them from another attachment.
 * InitInheritance runs from both Awake and Initialize: it copies the parts chosen by the
 * Inheritance flags from InheritedObject, then looks for a point of the RemovalPoint type and
 * stores it for GetRemovalPoint.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


[SDKScriptAttribute(Full = true)]
public abstract class ConstructionAttachmentBase : HurtMonoBehavior, IConstructionAttachment
{
    /// <summary>
    /// Stored as a string key and translated through AttachmentPointTypeManager on every get and
    /// set.
    /// </summary>
    public ushort LocalAttachmentPointType
    {
        get
        {
            return AttachmentPointTypeManager.Get(this.LocalAttachmentPointTypeKey);
        }
        set
        {
            this.LocalAttachmentPointTypeKey = AttachmentPointTypeManager.Get(value);
        }
    }


    public virtual void Awake()
    {
        this.InitInheritance();
    }


    public void InitInheritance()
    {
        if (this.Inheritance.InheritedObject != null)
        {
            if (this.Inheritance.VolumeScale)
            {
                this.ConstructionConfiguration.PhysicalProperties.VolumeScale = this.Inheritance.InheritedObject.ConstructionConfiguration.PhysicalProperties.VolumeScale;
            }
            if (this.Inheritance.AttachmentPoints)
            {
                // Assigns the same List instance, so both attachments then share one list and a
                // change made through either is seen by both.
                this.AttachmentPoints = this.Inheritance.InheritedObject.AttachmentPoints;
            }
            if (this.Inheritance.LocalPoints)
            {
                this.LocalAttachmentPoints = this.Inheritance.InheritedObject.LocalAttachmentPoints;
                this.LocalAttachmentPointType = this.Inheritance.InheritedObject.LocalAttachmentPointType;
            }
            if (this.Inheritance.Validation)
            {
                this.ValidationConfiguration = this.Inheritance.InheritedObject.ValidationConfiguration;
            }
        }
        // Walks backwards and overwrites on each match, so the lowest-index RemovalPoint wins.
        // With no match, RemovalPoint keeps whatever value it already had. AttachmentPoints must
        // be non-null here.
        for (int i = this.AttachmentPoints.Count - 1; i >= 0; i--)
        {
            AttachmentPoint attachmentPoint = this.AttachmentPoints[i];
            if (attachmentPoint.Type == AttachmentPointTypeManager.Get("RemovalPoint"))
            {
                this.RemovalPoint = new AttachmentPoint?(attachmentPoint);
            }
        }
    }


    public AttachmentPoint? GetRemovalPoint()
    {
        return this.RemovalPoint;
    }


    public virtual void Initialize()
    {
        this.InitInheritance();
    }


    public List<AttachmentPoint> GetLocalAttachmentPoints()
    {
        return this.LocalAttachmentPoints;
    }


    public List<AttachmentPoint> GetAttachmentPoints()
    {
        return this.AttachmentPoints;
    }


    public ConstructionValidationConfiguration GetValidationConfiguration()
    {
        return this.ValidationConfiguration;
    }


    /// <summary>
    /// Returns null unless a subclass overrides it.
    /// </summary>
    public virtual StructureProperties GetConstructionProperties()
    {
        return null;
    }


    public virtual ConstructionAttachmentProperties GetConstructionAttachmentProperties()
    {
        return this.ConstructionConfiguration;
    }


    public virtual uint GetBuildLimitCost()
    {
        return this.BuildLimitCostConfiguration.Cost;
    }


    public ConstructionAttachmentIdentifier GetIdentifier()
    {
        return this.Identifier;
    }


    public GameObject GetGameObject()
    {
        return this.gameObject;
    }


    public ushort GetLocalAttachmentType()
    {
        return this.LocalAttachmentPointType;
    }


    public BuildLimitCost GetBuildLimitConfig()
    {
        return this.BuildLimitCostConfiguration;
    }


    public ConstructionAttachmentIdentifier Identifier = default(ConstructionAttachmentIdentifier);


    public ConstructionAttachmentProperties ConstructionConfiguration = new ConstructionAttachmentProperties();


    public ConstructionAttachmentInheritance Inheritance;


    public List<AttachmentPoint> LocalAttachmentPoints;


    public List<AttachmentPoint> AttachmentPoints;


    public BuildLimitCost BuildLimitCostConfiguration;


    public ConstructionValidationConfiguration ValidationConfiguration = new ConstructionValidationConfiguration();


    /// <summary>
    /// Set by InitInheritance; null until a removal point is found.
    /// </summary>
    public AttachmentPoint? RemovalPoint;

    public string LocalAttachmentPointTypeKey;
}
