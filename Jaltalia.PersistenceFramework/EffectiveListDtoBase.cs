using Jaltalia.Gui;
using Jaltalia.PersistenceFramework.Internal;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace Jaltalia.PersistenceFramework
{
  /// <summary>
  /// Represents a data transfer object that facilitates editing database entity data values, which may or may
  /// not have been defined in a list entity, versus a default entity located in its own database table.
  /// </summary>
  /// <typeparam name="TDto">The type of the data transfer object being maintained.</typeparam>
  /// <typeparam name="TEntity">The type of the entity in the list, which contains redundant entity data.</typeparam>
  /// <typeparam name="TDefaultEntity">The type of the default entity, from which to copy data values.</typeparam>
  public abstract record EffectiveListDtoBase<TDto, TEntity, TDefaultEntity> : GuiEditable<TDto>
    where TDto : EffectiveListDtoBase<TDto, TEntity, TDefaultEntity>, new()
    where TEntity : class, IBusinessEntity
    where TDefaultEntity : class, IBusinessEntity
  {
    #region Fields

    /// <summary>
    /// Resolved once per closed generic type; every DTO of the same type arguments shares these
    /// helpers.
    /// </summary>
    private static readonly IQueryHelper entityHelper = QueryHelper.GetHelper(typeof(TEntity));
    private static readonly IQueryHelper defaultHelper = QueryHelper.GetHelper(typeof(TDefaultEntity));
    /// <summary>
    /// Only writable DTO properties take part in change tracking and comparison; read-only ones are
    /// never mirrored into the list entity.
    /// </summary>
    private static readonly IDictionary<string, PropertyInfo> properties =
      typeof(TDto).GetProperties().Where(property => property.CanWrite).ToDictionary(property => property.Name);

    /// <summary>
    /// Set only by CreateDto; a DTO built through the public constructor has no list, so editing it
    /// throws when the override is first added.
    /// </summary>
    private BusinessEntityList<TEntity> entityList;
    private TEntity entity;
    private TDefaultEntity defaultEntity;

    #endregion

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="EffectiveListDtoBase{TDto, TEntity, TDefaultEntity}" /> class.
    /// </summary>
    protected EffectiveListDtoBase()
    {
    }

    #endregion

    #region CreateDto

    internal static TDto CreateDto(BusinessEntityList<TEntity> entityList, TDefaultEntity defaultEntity)
    {
      // Every DTO starts as a copy of the default entity, so unedited values already show the
      // defaults.
      var dto = CopyHelper.ConvertTo<TDto>(defaultEntity, CopyPropertiesOptions.DoNotThrowIfNothingInCommon);
      dto.DefaultEntity = defaultEntity;
      dto.entityList = entityList;
      return dto;
    }
    internal static TDto CreateDto(BusinessEntityList<TEntity> entityList, TDefaultEntity defaultEntity, TEntity entity)
    {
      // Members that are null on the list entity are collected so that the copy skips them and
      // leaves the default values in place.
      var dto = CreateDto(entityList, defaultEntity);
      var members = GetNullableMembers()
        .Where(info => info.GetValue(entity) == null)
        .Select(info => info.MemberName)
        .ToList();

      // After this copy, non-null list values override the defaults already in the DTO.
      CopyHelper.CopyProperties(entity, dto, CopyPropertiesOptions.DoNotThrowIfNothingInCommon, members);
      // Set through the property so that the same DTO instance tracks the list entity it was built
      // from.
      dto.Entity = entity;
      return dto;
    }

    #endregion

    #region Properties

    /// <summary>
    /// Gets a value indicating whether attributes from an entity being retrieved from the list, match that of
    /// the default entity.
    /// </summary>
    /// <value><b>true</b> if the specific entity from the list exists and is different from the default entity;
    /// otherwise, <b>false</b>.</value>
    public bool IsDifferent
    {
      get
      {
        // With no list entry there is nothing to differ from, so the values are the defaults.
        if (Entity == null)
        {
          return false;
        }

        return AreEntitiesEqual() == false;
      }
    }

    /// <summary>
    /// Gets the specific effective entity that exists in the entity list, if any.
    /// </summary>
    /// <value>The effective entity when <see cref="IsDifferent" /> is <b>true</b>; otherwise, <b>null</b>.</value>
    protected TEntity Entity
    {
      get => entity;
      private set => entity = value;
    }

    /// <summary>
    /// Gets the default entity in which the list entity data is compared and reset if the user has not edited
    /// any of the entity data members.
    /// </summary>
    /// <value>The <typeparamref name="TDefaultEntity" /> value.</value>
    protected TDefaultEntity DefaultEntity
    {
      get => defaultEntity;
      private set => defaultEntity = value;
    }

    #endregion

    #region FirePropertyChanged

    /// <summary>
    /// Provides notification to clients that a specific property has changed its value.
    /// </summary>
    /// <param name="args">If non-<b>null</b>, the <see cref="PropertyChangedEventArgs" />.</param>
    /// <exception cref="InvalidOperationException">Thrown when the object is marked as Immutable, such
    /// as within a <see cref="GuiScreen" /> with an <b>AddOrEdit</b> of <see cref="GuiEditMode.View" />,
    /// and a property set is initiated other than internally.</exception>
    protected override void FirePropertyChanged(PropertyChangedEventArgs args)
    {
      // Only changes to writable DTO properties are mirrored; other notifications pass straight to
      // the base.
      if (args?.PropertyName != null && properties.TryGetValue(args.PropertyName, out var property))
      {
        // Order matters: the override must exist before the value is written to it, and it is
        // removed afterwards only if every field matches the default again.
        EnsureSpecificEntityExists();
        // A DTO property with no matching database field on the list entity is not copied.
        if (entityHelper.GetMemberInformation(args.PropertyName) is IFieldInfo field)
        {
          field.SetValue(Entity, property.GetValue(this));
        }
        EnsureEqualSpecificEntityDoesNotExist();
      }

      // Raised for every change, including those that had no effect on the list entity.
      base.FirePropertyChanged(args);
    }

    #endregion

    #region AreEntitiesEqual

    /// <summary>
    /// Determines where the specific entity in the list is equal to the default entity.
    /// </summary>
    /// <returns><b>true</b> if all database fields match with the default entity; otherwise, <b>false</b>.
    /// </returns>
    protected virtual bool AreEntitiesEqual()
    {
      // A null list value counts as matching, since null means the default applies; only a
      // non-null value that differs makes the entities unequal.
      foreach (var property in properties.Values)
      {
        // Properties that are not database fields on both entity types are ignored in the
        // comparison.
        if (defaultHelper.GetMemberInformation(property.Name) is IFieldInfo defaultField)
        {
          if (entityHelper.GetMemberInformation(property.Name) is IFieldInfo entityField)
          {
            if (object.Equals(defaultField.GetValue(DefaultEntity), entityField.GetValue(Entity)) == false &&
              entityField.GetValue(Entity) != null)
            {
              return false;
            }
          }
        }
      }

      return true;
    }

    #endregion

    #region EnsureSpecificEntityExists

    private void EnsureSpecificEntityExists()
    {
      if (Entity != null)
      {
        return;
      }

      // add the entity
      Entity = entityList.AddNew(DefaultEntity.Key.InternalGetValueAsKey());
      // Subscribed so that a rollback can drop the stale reference; unsubscribed again once the
      // entry is committed.
      Entity.DataContextNotification += OnDataContextNotification;

      // copy nullable members, since they are not defined in the UI
      CopyHelper.CopyPropertiesFrom<TDefaultEntity>(Entity, DefaultEntity, CopyPropertiesOptions.DoNotThrowIfNothingInCommon, GetNullableMemberNames());
      base.FirePropertyChanged(nameof(IsDifferent));
    }

    #endregion

    #region EnsureEqualSpecificEntityDoesNotExist

    private void EnsureEqualSpecificEntityDoesNotExist()
    {
      if (Entity == null || AreEntitiesEqual() == false)
      {
        return;
      }

      // An override that matches the defaults again is deleted so that the list holds only real
      // differences.
      Entity.Delete();
      Entity = null;
      base.FirePropertyChanged(nameof(IsDifferent));
    }

    #endregion

    #region OnDataContextNotification

    private void OnDataContextNotification(object sender, DataContextNotificationEventArgs e)
    {
      // After a rollback the added entry no longer exists, so the DTO goes back to showing the
      // defaults.
      if (e.Action == DataContextAction.Rollback)
      {
        Entity = null;
        base.FirePropertyChanged(nameof(IsDifferent));
      }

      // Once committed, the entry is permanent and no longer needs rollback tracking. The handler
      // is unsubscribed only here, so an entry deleted by EnsureEqualSpecificEntityDoesNotExist
      // stays subscribed.
      if (Entity != null && (e.Action == DataContextAction.CommitTemporary || e.Action == DataContextAction.CommitFinal))
      {
        Entity.DataContextNotification -= OnDataContextNotification;
      }
    }

    #endregion

    #region GetNullableMemberNames

    private static IEnumerable<IFieldInfo> GetNullableMembers()
    {
      // Nullable database fields of the list entity; these fall back to the default values when
      // null.
      return entityHelper.DatabaseFields.Where(info => info.IsNullable);
    }

    private static IList<string> GetNullableMemberNames()
    {
      return GetNullableMembers().Select(info => info.MemberName).ToList();
    }

    #endregion
  }
}
