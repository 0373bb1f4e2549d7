using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

namespace Melrinix.X.Common.Infrastructure.EFCoreAdapter;

/// <summary>
/// A base implementation of <see cref="Microsoft.EntityFrameworkCore.DbContext"/>.
/// </summary>
public abstract class XDbContext : Microsoft.EntityFrameworkCore.DbContext
{
    /// <summary>
    /// Initializes a new instance of the <see cref="XDbContext"/> class.
    /// Do not use this constructor unless you know what you want to achieve...
    /// </summary>
    protected XDbContext() : base() { }

    /// <summary>
    /// Initializes a new instance of the <see cref="XDbContext"/> class <see cref="XDbContext"/> class using the
    /// specified options.  The <see cref="OnConfiguring"/> method will still be called to allow further
    /// configuration of the options.
    /// </summary>
    /// <param name="options">The options for this context.</param>
    protected XDbContext(DbContextOptions options) : base(options) { }

    /// <inheritdoc/>
    protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
    {
        // Base configuration runs first so the tracking behavior set below wins over anything it
        // sets.
        base.OnConfiguring(optionsBuilder);

        // Reads are untracked by default, so loaded entities must be attached, as with Update,
        // before changes to them are saved.
        optionsBuilder
            .UseQueryTrackingBehavior(DefaultQueryTrackingBehavior());
    }

    /// <inheritdoc/>
    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        base.OnModelCreating(modelBuilder);

        // Explicit configurations are applied before HandleProps, so a max length set in a
        // configuration is kept by HandleStringProp.
        ApplyConfigs(modelBuilder);

        HandleProps(modelBuilder);
    }

    /// <summary>
    /// Applies configs to the entities. It applies configs from the current and the calling assembly.
    /// Meaning, From this Nuget package assembly and The Assembly of the project using it.
    /// </summary>
    protected virtual void ApplyConfigs(ModelBuilder modelBuilder)
    {
        modelBuilder.ApplyConfigurationsFromAssembly(Assembly.GetExecutingAssembly());
        // The derived context's assembly is the assembly of the project using this package.
        modelBuilder.ApplyConfigurationsFromAssembly(GetType().Assembly);
    }

    /// <summary>
    /// Handles all the properties and property types of all entities (Of <see cref="modelBuilder"/>).
    /// A property could be handled when is of string type, or an id, or is an enum type or default value,...etc...
    /// <para/>
    /// Override methods (of same pattern "HandleXXXProp") in this method (or as per need) to provide custom behaviors.
    /// </summary>
    protected virtual void HandleProps(ModelBuilder modelBuilder)
    {
        foreach (var entityType in modelBuilder.Model.GetEntityTypes())
        {
            foreach (var prop in entityType.GetProperties())
            {
                // Order matters for enums: HandleEnumProp runs last, so its enum length is not
                // overridden by other handlers.
                HandleStringProp(prop);
                HandleSerialProp(prop);
                HandleRowVersionProp(prop);
                HandleEnumProp(prop);
            }
        }
    }

    /// <summary>
    /// Sets a default max length for properties of type string. This method will add the max length config
    /// (by calling <see cref="IMutableProperty.SetMaxLength(int?)"/>) only if
    /// <see cref="IReadOnlyPropertyBase.ClrType"/> is <see cref="string"/> and
    /// <see cref="IReadOnlyProperty.GetMaxLength()"/> returns null.
    /// </summary>
    protected virtual void HandleStringProp(IMutableProperty prop)
    {
        // Only strings with no configured length are changed; an explicit length, including one
        // from ApplyConfigs, is left alone.
        if (prop.ClrType != typeof(string) || prop.GetMaxLength() is not null) return;

        prop.SetMaxLength(DefaultStringLength());
    }

    /// <summary>
    /// Treats int and long props with name "Serial" (if <see cref="ShouldTreatSerials"/> returns true) as
    /// identity column.
    /// </summary>
    protected virtual void HandleSerialProp(IMutableProperty prop)
    {
        bool serialType = prop.ClrType == typeof(int) || prop.ClrType == typeof(long),
            serialName = prop.Name is "Serial",
            shouldTreat = serialType && serialName && ShouldTreatSerials();

        if (!shouldTreat) return;

        // The database generates the value on insert; Ignore keeps updates from ever writing it
        // back, so the number cannot change after creation.
        prop.ValueGenerated = ValueGenerated.OnAdd;
        prop.SetAfterSaveBehavior(PropertySaveBehavior.Ignore);
    }

    /// <summary>
    /// Gives genral configs for props of type <see cref="uint"/> with name "RowVersion".
    /// </summary>
    protected virtual void HandleRowVersionProp(IMutableProperty prop)
    {
        if (prop.ClrType != typeof(uint) || prop.Name != "RowVersion") return;

        // As a concurrency token, RowVersion is compared in the WHERE clause of updates and
        // deletes; a mismatch makes SaveChanges throw a concurrency exception.
        prop.IsConcurrencyToken = true;
        // Regenerated by the database on every insert and update, and Ignore stops the app from
        // overwriting it.
        prop.ValueGenerated = ValueGenerated.OnAddOrUpdate;
        prop.SetAfterSaveBehavior(PropertySaveBehavior.Ignore);
    }

    /// <summary>
    /// Give enum props that are of string type a default string length using
    /// <see cref="DefaultEnumStringLength"/>.
    /// </summary>
    protected virtual void HandleEnumProp(IMutableProperty prop)
    {
        // BaseType is Enum only for non-nullable enum types; nullable enums have ClrType
        // Nullable<T> and are skipped.
        if (prop.ClrType.BaseType != typeof(Enum)) return;

        if (!ShouldConvertEnumToString()) return;

        // The converter type must be built at runtime because the enum type is only known from the
        // property.
        Type converterType = typeof(EnumToStringConverter<>).MakeGenericType(prop.ClrType);

        ValueConverter? converter =
            Activator.CreateInstance(converterType, new ConverterMappingHints()) as ValueConverter;

        prop.SetValueConverter(converter);

        // Stored names longer than this length would not fit the column.
        prop.SetMaxLength(DefaultEnumStringLength());
    }

    /// <summary>
    /// Decides if enum types should be stored as strings in db.
    /// <para/>
    /// By default this always returns <see langword="true"/>
    /// </summary>
    protected virtual bool ShouldConvertEnumToString() => true;

    /// <summary>
    /// Decides if we should consider the "Serial" key word.
    /// </summary>
    protected virtual bool ShouldTreatSerials() => true;

    /// <summary>
    /// Default string length value. By default it returns <c>256</c>.
    /// </summary>
    protected virtual int DefaultStringLength() => 256;

    /// <summary>
    /// Default string length value form enum types. By default it returns <c>128</c>.
    /// </summary>
    protected virtual int DefaultEnumStringLength() => 128;

    /// <inheritdoc cref="DbContextOptionsBuilder.UseQueryTrackingBehavior(QueryTrackingBehavior)"/>
    protected virtual QueryTrackingBehavior DefaultQueryTrackingBehavior()
        => QueryTrackingBehavior.NoTracking;
}
